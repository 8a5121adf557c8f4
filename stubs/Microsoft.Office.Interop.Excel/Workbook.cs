// Stand-in for Excel's workbook, its sheets, windows, names and custom properties (see Application.cs).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);
    public delegate void WorkbookEvents_NewSheetEventHandler(object Sh);
    public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
    public delegate void WorkbookEvents_SheetBeforeDeleteEventHandler(object Sh);
    public delegate void WorkbookEvents_WindowActivateEventHandler(Window Wn);
    public delegate void WorkbookEvents_WindowDeactivateEventHandler(Window Wn);

    public interface _Workbook
    {
        string FullName { get; }

        void Activate();

        void SaveAs(object Filename);
    }

    public class Workbook : _Workbook
    {
        internal readonly List<Worksheet> SheetList = new List<Worksheet>();
        internal readonly List<Name> NameList = new List<Name>();
        internal Worksheet ActiveWorksheet;
        internal bool IsClosed;
        private readonly CustomProperties properties = new CustomProperties();
        private readonly Window window = new Window();
        private string name;
        private string path;
        private int sheetCount;

        internal Workbook(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        public event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
        public event WorkbookEvents_NewSheetEventHandler NewSheet;
        public event WorkbookEvents_SheetActivateEventHandler SheetActivate;
        public event WorkbookEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
        public event WorkbookEvents_WindowActivateEventHandler WindowActivate;
        public event WorkbookEvents_WindowDeactivateEventHandler WindowDeactivate;

        public object ActiveSheet => Alive.ActiveWorksheet;

        public Application Application => new Application();

        public object CustomDocumentProperties => Alive.properties;

        public string FullName => System.IO.Path.Combine(Path, name);

        public string Name => Alive.name;

        public Names Names => new Names(Alive.NameList);

        public string Path => Alive.path;

        public bool Saved { get; set; }

        public Windows Windows => new Windows(Alive.window);

        public Sheets Worksheets => new Sheets(Alive);

        private Workbook Alive => IsClosed ? throw ExcelError.Create("The workbook has been closed") : this;

        public void Activate()
        {
            var previous = Application.ActiveWorkbook;
            if (Alive == previous)
            {
                return;
            }
            Application.ActiveWorkbook = this;
            previous?.WindowDeactivate?.Invoke(previous.window);
            WindowActivate?.Invoke(window);
        }

        /// <summary>
        /// Takes no arguments and never prompts or saves in this stub. Excel's Close accepts
        /// SaveChanges and Filename, and with DisplayAlerts on it asks before closing an unsaved
        /// workbook.
        /// </summary>
        public void Close()
        {
            var cancel = false;
            Alive.BeforeClose?.Invoke(ref cancel);
            if (cancel)
            {
                return;
            }
            IsClosed = true;
            Application.OpenWorkbooks.Remove(this);
            if (Application.ActiveWorkbook == this)
            {
                Application.ActiveWorkbook = Application.OpenWorkbooks.LastOrDefault();
            }
        }

        public void Save()
        {
            SaveAs(Alive.path == "" ? System.IO.Path.Combine(Environment.CurrentDirectory, name + ".xlsx") : FullName);
        }

        public void SaveAs(object Filename)
        {
            var fullName = System.IO.Path.GetFullPath((string)Filename);
            var file = new
            {
                Properties = Alive.properties.Items.Select(property => new { property.Name, property.Value }),
                Names = NameList.Where(item => SheetList.Contains(item.Range.Sheet)).Select(item => new { Name = item.NameLocal, Sheet = item.Range.Sheet.Name, item.Range.Address }),
                ActiveSheet = ActiveWorksheet.Name,
                Sheets = SheetList.Select(sheet => new
                {
                    sheet.Name,
                    Protected = sheet.IsProtected,
                    sheet.Filter,
                    Properties = sheet.CustomProperties.Items.Select(property => new { property.Name, property.Value }),
                    Cells = sheet.Data.Select(cell => new
                    {
                        new Range(sheet, cell.Key.Row, cell.Key.Column, cell.Key.Row, cell.Key.Column).Address,
                        cell.Value.Value,
                        cell.Value.Formula,
                        cell.Value.Format
                    })
                })
            };
            // Writes this stub's own JSON whatever the file name says, where Excel writes a real
            // workbook file such as xlsx.
            File.WriteAllText(fullName, JsonConvert.SerializeObject(file, Formatting.Indented));
            name = System.IO.Path.GetFileName(fullName);
            path = System.IO.Path.GetDirectoryName(fullName);
            Saved = true;
        }

        internal static Workbook Read(string fullName)
        {
            var file = JObject.Parse(File.ReadAllText(fullName));
            var workbook = new Workbook(System.IO.Path.GetFileName(fullName), System.IO.Path.GetDirectoryName(fullName)) { Saved = true };
            ReadProperties(file, workbook.properties);
            foreach (var sheetToken in file["Sheets"])
            {
                var sheet = new Worksheet(workbook, (string)sheetToken["Name"]);
                workbook.SheetList.Add(sheet);
                sheet.IsProtected = (bool)sheetToken["Protected"];
                sheet.Filter = sheetToken["Filter"].ToObject<object>();
                ReadProperties(sheetToken, sheet.CustomProperties);
                foreach (var cellToken in sheetToken["Cells"])
                {
                    var range = sheet.Cells[(string)cellToken["Address"]];
                    var cell = sheet.Cell(range.Top, range.Left);
                    cell.Value = cellToken["Value"].ToObject<object>();
                    cell.Formula = (string)cellToken["Formula"];
                    cell.Format = cellToken["Format"].ToObject<Dictionary<string, object>>();
                }
            }
            foreach (var nameToken in file["Names"])
            {
                var sheet = workbook.SheetList.First(item => item.Name == (string)nameToken["Sheet"]);
                workbook.NameList.Add(new Name((string)nameToken["Name"], sheet.Cells[(string)nameToken["Address"]]));
            }
            workbook.ActiveWorksheet = workbook.SheetList.First(item => item.Name == (string)file["ActiveSheet"]);
            return workbook;
        }

        /// <summary>
        /// Adds a sheet before the active one, named SheetN with the next unused N
        /// </summary>
        internal Worksheet AddSheet()
        {
            string sheetName = null;
            while (sheetName == null || SheetList.Any(item => item.HasName(sheetName)))
            {
                sheetName = "Sheet" + ++sheetCount;
            }
            var sheet = new Worksheet(this, sheetName);
            SheetList.Insert(ActiveWorksheet == null ? SheetList.Count : SheetList.IndexOf(ActiveWorksheet), sheet);
            ActiveWorksheet = ActiveWorksheet ?? sheet;
            return sheet;
        }

        internal void ActivateSheet(Worksheet sheet)
        {
            var previous = ActiveWorksheet;
            if (previous == sheet)
            {
                return;
            }
            ActiveWorksheet = sheet;
            previous.RaiseDeactivate();
            sheet.RaiseActivate();
            SheetActivate?.Invoke(sheet);
        }

        internal void RaiseNewSheet(Worksheet sheet)
        {
            NewSheet?.Invoke(sheet);
        }

        internal void RaiseSheetBeforeDelete(Worksheet sheet)
        {
            SheetBeforeDelete?.Invoke(sheet);
        }

        private static void ReadProperties(JToken owner, CustomProperties properties)
        {
            foreach (var property in owner["Properties"])
            {
                properties.Add((string)property["Name"], property["Value"].ToObject<object>());
            }
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public object this[object Index]
        {
            get
            {
                var sheet = Index is string sheetName
                    ? workbook.SheetList.FirstOrDefault(item => item.HasName(sheetName))
                    : workbook.SheetList.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return sheet ?? throw ExcelError.Create($"Subscript out of range: no sheet {Index}");
            }
        }

        public object Add()
        {
            var sheet = workbook.AddSheet();
            workbook.ActivateSheet(sheet);
            workbook.RaiseNewSheet(sheet);
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return workbook.SheetList.ToList().GetEnumerator();
        }
    }

    public class Window
    {
        public double Height { get; set; } = 600;

        public double Left { get; set; }

        public double Top { get; set; }

        public double Width { get; set; } = 800;
    }

    public class Windows
    {
        private readonly Window window;

        internal Windows(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// Only index 1 gives a window here, as each workbook has one. Excel's Windows can hold
        /// several and also takes a window caption as index.
        /// </summary>
        public Window this[object Index] => Convert.ToInt32(Index) == 1 ? window : throw ExcelError.Create($"No window {Index}");
    }

    public class Name
    {
        internal Name(string nameLocal, Range range)
        {
            NameLocal = nameLocal;
            Range = range;
        }

        public string NameLocal { get; }

        /// <summary>
        /// Excel keeps a name when its sheet is deleted, and the name then refers to no range
        /// </summary>
        public Range RefersToRange
        {
            get
            {
                // Names in this stub always hold a range, so this fails only through the sheet
                // check. Excel also fails for a name that refers to a constant or a formula.
                _ = Range.Sheet.Alive;
                return Range;
            }
        }

        internal Range Range { get; }
    }

    public class Names : IEnumerable
    {
        private readonly List<Name> names;

        internal Names(List<Name> names)
        {
            this.names = names;
        }

        public IEnumerator GetEnumerator()
        {
            return names.ToList().GetEnumerator();
        }
    }

    /// <summary>
    /// A worksheet's CustomProperties, and also a workbook's CustomDocumentProperties, which Excel types as object
    /// </summary>
    public class CustomProperties : IEnumerable
    {
        internal readonly List<CustomProperty> Items = new List<CustomProperty>();

        public int Count => Items.Count;

        public CustomProperty this[object Index]
        {
            get
            {
                var property = Index is string propertyName
                    ? Items.FirstOrDefault(item => item.Name == propertyName)
                    : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return property ?? throw ExcelError.Create($"No custom property {Index}");
            }
        }

        public CustomProperty Add(string Name, object Value)
        {
            var property = new CustomProperty(this, Name, Value);
            Items.Add(property);
            return property;
        }

        /// <summary>
        /// LinkToContent and Type are ignored in this stub, where Office's DocumentProperties.Add
        /// stores the value under the given type and can link it to content.
        /// </summary>
        public CustomProperty Add(string Name, bool LinkToContent, object Type, object Value)
        {
            return Add(Name, Value);
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }
    }

    public class CustomProperty
    {
        private readonly CustomProperties owner;

        internal CustomProperty(CustomProperties owner, string name, object value)
        {
            this.owner = owner;
            Name = name;
            Value = value;
        }

        public string Name { get; }

        /// <summary>
        /// Read-only in this stub; Excel's CustomProperty.Value can also be set.
        /// </summary>
        public object Value { get; }

        public void Delete()
        {
            owner.Items.Remove(this);
        }
    }
}
