// Stand-in for Excel's cell range and its formatting (see Application.cs). A range is a rectangle of a sheet's cells;
// formatting is kept for each cell under keys such as "Font.Bold".
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Range : IEnumerable
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        private static readonly Regex AddressPattern = new Regex(@"^\$?([A-Z]{1,3})\$?(\d{1,7})(?::\$?([A-Z]{1,3})\$?(\d{1,7}))?$", RegexOptions.IgnoreCase);
        internal readonly Worksheet Sheet;
        internal readonly int Top, Left, Bottom, Right;

        internal Range(Worksheet sheet, int top, int left, int bottom, int right)
        {
            if (top < 1 || left < 1 || bottom > MaxRows || right > MaxColumns)
            {
                throw ExcelError.Create("The range is outside the worksheet");
            }
            Sheet = sheet;
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public string Address
        {
            get
            {
                var first = $"${ColumnName(Left)}${Top}";
                return Top == Bottom && Left == Right ? first : $"{first}:${ColumnName(Right)}${Bottom}";
            }
        }

        public Borders Borders => new Borders(this);

        public Range Cells => this;

        public Font Font => new Font(this);

        public object Formula
        {
            // For a range of several cells, this stub gives only the top-left cell's formula, or
            // its value as text. Excel gives a two-dimensional array with one entry per cell.
            get => First == null ? "" : First.Formula ?? Convert.ToString(First.Value);
            set => Write(value);
        }

        public object HorizontalAlignment { set => SetFormat("HorizontalAlignment", value); }

        public Interior Interior => new Interior(this);

        public object Locked { set => SetFormat("Locked", value); }

        public object MergeCells { set => SetFormat("MergeCells", value); }

        /// <summary>
        /// Adds a workbook name that refers to this range
        /// </summary>
        public object Name
        {
            set
            {
                var names = Sheet.Alive.Workbook.NameList;
                names.RemoveAll(item => string.Equals(item.NameLocal, (string)value, StringComparison.OrdinalIgnoreCase));
                names.Add(new Name((string)value, this));
            }
        }

        public object NumberFormat { set => SetFormat("NumberFormat", value); }

        public object ShrinkToFit { set => SetFormat("ShrinkToFit", value); }

        public object Value
        {
            // Only the top-left cell's value, even for a range of several cells. Excel gives a
            // two-dimensional array for such a range.
            get => First?.Value;
            set => Write(value);
        }

        public object Value2
        {
            // The same as Value in this stub. Excel's Value2 gives dates and currency amounts as
            // plain numbers.
            get => Value;
            set => Write(value);
        }

        public object VerticalAlignment { set => SetFormat("VerticalAlignment", value); }

        public Worksheet Worksheet => Sheet;

        private CellData First => Sheet.Alive.Data.TryGetValue((Top, Left), out var cell) ? cell : null;

        private IEnumerable<CellData> StoredCells => Sheet.Alive.Data
            .Where(cell => cell.Key.Row >= Top && cell.Key.Row <= Bottom && cell.Key.Column >= Left && cell.Key.Column <= Right)
            .Select(cell => cell.Value).ToList();

        /// <summary>
        /// Range["B2:D4"]: the range at an address, counted from this range's top-left cell; Cells[row, column]: one cell
        /// </summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                if (!(Cell1 is string address))
                {
                    return Offset(Convert.ToInt32(Cell1), Convert.ToInt32(Cell2), 0, 0);
                }
                // Only single cells and rectangles such as B2:D4 parse here. Whole columns or rows
                // such as A:A, and defined names, throw, whereas Excel accepts them.
                var match = AddressPattern.Match(address);
                if (!match.Success)
                {
                    throw ExcelError.Create($"Invalid address: {address}");
                }
                int row1 = int.Parse(match.Groups[2].Value), column1 = ColumnNumber(match.Groups[1].Value);
                int row2 = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : row1;
                int column2 = match.Groups[3].Success ? ColumnNumber(match.Groups[3].Value) : column1;
                return Offset(Math.Min(row1, row2), Math.Min(column1, column2), Math.Abs(row2 - row1), Math.Abs(column2 - column1));
            }
        }

        public object AutoFilter(object Field, object Criteria1, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            // Only records the filter's arguments on the sheet. Excel hides the rows that don't
            // match.
            Sheet.Alive.Filter = JObject.FromObject(new { Range = Address, Field, Criteria1, Operator, Criteria2, VisibleDropDown });
            return true;
        }

        public object Clear()
        {
            ClearContents();
            return ClearFormats();
        }

        public object ClearContents()
        {
            CheckUnlocked();
            foreach (var cell in StoredCells)
            {
                cell.Value = cell.Formula = null;
            }
            Sheet.RaiseChange(this);
            return true;
        }

        public object ClearFormats()
        {
            foreach (var cell in StoredCells)
            {
                cell.Format.Clear();
            }
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            for (var row = Top; row <= Bottom; row++)
            {
                for (var column = Left; column <= Right; column++)
                {
                    yield return new Range(Sheet, row, column, row, column);
                }
            }
        }

        internal void SetFormat(string key, object value)
        {
            foreach (Range cell in this)
            {
                Sheet.Alive.Cell(cell.Top, cell.Left).Format[key] = value;
            }
        }

        private static string ColumnName(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }

        private static int ColumnNumber(string name)
        {
            return name.ToUpperInvariant().Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);
        }

        /// <summary>
        /// A protected sheet refuses changes to its locked cells; cells are locked unless formatted otherwise
        /// </summary>
        private void CheckUnlocked()
        {
            var unlocked = StoredCells.Count(cell => cell.Format.TryGetValue("Locked", out var locked) && Equals(locked, false));
            if (Sheet.IsProtected && unlocked < (long)(Bottom - Top + 1) * (Right - Left + 1))
            {
                throw ExcelError.Create("The cell or chart that you're trying to change is on a protected sheet");
            }
        }

        private Range Offset(int row, int column, int extraRows, int extraColumns)
        {
            return new Range(Sheet, Top + row - 1, Left + column - 1, Top + row - 1 + extraRows, Left + column - 1 + extraColumns);
        }

        /// <summary>
        /// Every cell gets the same object, so an array is stored whole in each cell. Excel spreads
        /// a two-dimensional array over the range's cells.
        /// </summary>
        private void Write(object value)
        {
            CheckUnlocked();
            var formula = value is string text && text.StartsWith("=") ? text : null;
            foreach (Range position in this)
            {
                var cell = Sheet.Cell(position.Top, position.Left);
                cell.Formula = formula;
                cell.Value = formula == null ? value : null;
            }
            Sheet.RaiseChange(this);
        }
    }

    /// <summary>
    /// A part of a range's formatting (font, interior, a border), kept for each cell under its prefix
    /// </summary>
    public abstract class RangeFormat
    {
        private readonly Range range;
        private readonly string prefix;

        internal RangeFormat(Range range, string prefix)
        {
            this.range = range;
            this.prefix = prefix;
        }

        public object Color { set => Set("Color", value); }

        protected void Set(string key, object value)
        {
            range.SetFormat(prefix + key, value);
        }
    }

    public class Font : RangeFormat
    {
        internal Font(Range range) : base(range, "Font.")
        {
        }

        public object Bold { set => Set("Bold", value); }

        public object Italic { set => Set("Italic", value); }

        public object Name { set => Set("Name", value); }

        public object Size { set => Set("Size", value); }
    }

    public class Interior : RangeFormat
    {
        internal Interior(Range range) : base(range, "Interior.")
        {
        }

        public object Pattern { set => Set("Pattern", value); }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range)
        {
            this.range = range;
        }

        public Border this[XlBordersIndex Index] => new Border(range, $"Borders.{Index}.");
    }

    public class Border : RangeFormat
    {
        internal Border(Range range, string prefix) : base(range, prefix)
        {
        }

        public object LineStyle { set => Set("LineStyle", value); }
    }
}
