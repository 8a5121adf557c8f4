// Stand-in for Excel's worksheet and its events (see Application.cs).
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void DocEvents_ActivateEventHandler();
    public delegate void DocEvents_ChangeEventHandler(Range Target);
    public delegate void DocEvents_DeactivateEventHandler();

    public interface DocEvents_Event
    {
        event DocEvents_ActivateEventHandler Activate;
        event DocEvents_ChangeEventHandler Change;
        event DocEvents_DeactivateEventHandler Deactivate;
    }

    public interface _Worksheet
    {
        void Activate();
    }

    public class Worksheet : _Worksheet, DocEvents_Event
    {
        internal readonly Dictionary<(int Row, int Column), CellData> Data = new Dictionary<(int Row, int Column), CellData>();
        internal readonly Workbook Workbook;
        internal object Filter;
        internal bool IsProtected;
        private readonly CustomProperties customProperties = new CustomProperties();
        private DocEvents_ActivateEventHandler activate;
        private DocEvents_ChangeEventHandler change;
        private DocEvents_DeactivateEventHandler deactivate;
        private bool deleted;
        private string name;

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            this.name = name;
        }

        event DocEvents_ActivateEventHandler DocEvents_Event.Activate
        {
            add => activate += value;
            remove => activate -= value;
        }

        event DocEvents_ChangeEventHandler DocEvents_Event.Change
        {
            add => change += value;
            remove => change -= value;
        }

        event DocEvents_DeactivateEventHandler DocEvents_Event.Deactivate
        {
            add => deactivate += value;
            remove => deactivate -= value;
        }

        public Application Application => new Application();

        /// <summary>
        /// Every cell of the sheet
        /// </summary>
        public Range Cells => new Range(Alive, 1, 1, Range.MaxRows, Range.MaxColumns);

        public CustomProperties CustomProperties => Alive.customProperties;

        public string Name
        {
            get => Alive.name;
            // This stub refuses only a name that another sheet of the workbook already has,
            // ignoring case; Excel also refuses names longer than 31 characters or containing
            // characters such as : / ? * [ ].
            set
            {
                if (Alive.Workbook.SheetList.Exists(sheet => sheet != this && sheet.HasName(value)))
                {
                    throw ExcelError.Create($"That name is already taken: {value}");
                }
                name = value;
            }
        }

        public dynamic Parent => Alive.Workbook;

        /// <summary>
        /// Excel's Range[Cell1]: Range["B2:D4"] is the range at that address
        /// </summary>
        public Range Range => Cells;

        internal Worksheet Alive => deleted || Workbook.IsClosed ? throw ExcelError.Create("The worksheet has been deleted or closed") : this;

        void _Worksheet.Activate()
        {
            Alive.Workbook.ActivateSheet(this);
        }

        /// <summary>
        /// Unlike Excel, which recalculates the sheet's formulas, this stub only checks that the
        /// sheet is still open and evaluates nothing.
        /// </summary>
        public void Calculate()
        {
            _ = Alive;
        }

        public void Delete()
        {
            var sheets = Alive.Workbook.SheetList;
            if (sheets.Count == 1)
            {
                throw ExcelError.Create("A workbook must contain at least one visible worksheet");
            }
            Workbook.RaiseSheetBeforeDelete(this);
            var index = sheets.IndexOf(this);
            sheets.Remove(this);
            if (Workbook.ActiveWorksheet == this)
            {
                Workbook.ActiveWorksheet = sheets[Math.Min(index, sheets.Count - 1)];
            }
            deleted = true;
        }

        /// <summary>
        /// Unlike Excel's Protect, this takes no password or options and only sets the flag.
        /// </summary>
        public void Protect()
        {
            Alive.IsProtected = true;
        }

        internal CellData Cell(int row, int column)
        {
            if (!Data.TryGetValue((row, column), out var cell))
            {
                Data[(row, column)] = cell = new CellData();
            }
            return cell;
        }

        internal bool HasName(string sheetName)
        {
            return string.Equals(name, sheetName, StringComparison.OrdinalIgnoreCase);
        }

        internal void RaiseActivate()
        {
            activate?.Invoke();
        }

        internal void RaiseChange(Range target)
        {
            change?.Invoke(target);
        }

        internal void RaiseDeactivate()
        {
            deactivate?.Invoke();
        }
    }

    /// <summary>
    /// What a cell holds: its value, or its formula (stored, not evaluated), and its formatting
    /// </summary>
    internal class CellData
    {
        public object Value;
        public string Formula;
        public Dictionary<string, object> Format = new Dictionary<string, object>();
    }
}
