using GalnoDex.Excel.Models;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace GalnoDex.Excel.Tests
{
    /// <summary>
    /// Cell range jobs through ExcelInterop, made as Program makes it
    /// </summary>
    public class CellRangeTests : IDisposable
    {
        private readonly ExcelInterop interop = new ExcelInterop(new ObjectManager());
        /// <summary>
        /// A new GUID per instance keeps the test runs' saved files apart.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        private readonly string book;
        private readonly string sheet;

        public CellRangeTests()
        {
            // CreateWorkbook and GetActiveWorksheet return ids, not objects. Every later call goes
            // through these ids.
            book = interop.Application.CreateWorkbook();
            sheet = interop.Workbook.GetActiveWorksheet(book);
        }

        [Fact]
        public void ValuesAndNamesAreSetReadAndCleared()
        {
            // The rows are ragged: the second row fills only B3, so C3 and D3 stay empty. The
            // formula is stored but not evaluated, so D2 has a formula and no value.
            interop.CellRange.SetValues(sheet, "B2:D4", new[]
            {
                new object[] { 1, "a", "=B2*2" },
                new object[] { 2.5 },
                new object[] { 3, 4, 5 },
            });

            var cells = interop.CellRange.GetCells(sheet, "B2:D4");
            // Cells come back row by row, left to right, with absolute addresses.
            Assert.Equal(new[] { "$B$2", "$C$2", "$D$2", "$B$3", "$C$3", "$D$3", "$B$4", "$C$4", "$D$4" }, cells.Select(cell => cell.Address));
            // Values are read back as strings: 1 gives "1" and 2.5 gives "2.5". The unevaluated
            // formula cell and the cells the short row skipped give null.
            Assert.Equal(new[] { "1", "a", null, "2.5", null, null, "3", "4", "5" }, cells.Select(cell => cell.Value));
            Assert.Equal("=B2*2", cells[2].Formula);
            // A lower-case address is accepted and returned in absolute upper-case form.
            Assert.Equal("$B$2:$D$4", interop.CellRange.GetAddress(sheet, "b2:d4"));

            interop.CellRange.SetName(sheet, "C2", "Label");
            var otherSheet = interop.Workbook.AddWorksheet(book);
            // The same address on another sheet of the same workbook gets a different name. The
            // assertions below show it is not reported for this sheet.
            interop.CellRange.SetName(otherSheet, "C2", "Elsewhere");
            Assert.Equal(new[] { "Label" }, interop.CellRange.GetNames(sheet, "$C$2"));
            // A name on C2 alone is not returned for C2:C3.
            Assert.Empty(interop.CellRange.GetNames(sheet, "C2:C3"));
            // Names are also reported per cell: B2 has none and C2 has Label.
            Assert.Equal(new[] { null, "Label" }, interop.CellRange.GetCells(sheet, "B2:C2").Select(cell => cell.Name));

            // the other sheet's name is kept and refers to no range
            interop.Worksheet.Delete(otherSheet);
            Assert.Equal(new[] { "Label" }, interop.CellRange.GetNames(sheet, "$C$2"));
            Assert.Equal(new[] { null, "Label" }, interop.CellRange.GetCells(sheet, "B2:C2").Select(cell => cell.Name));

            // ClearValues empties B2 (1) and B3 (2.5), and Clear empties D4 (5). C2, B4 and C4
            // keep "a", "3" and "4".
            interop.CellRange.ClearValues(sheet, "B2:B3");
            interop.CellRange.Clear(sheet, "D4");
            Assert.Equal(new[] { null, "a", null, "3", "4", null }, new[] { "B2", "C2", "B3", "B4", "C4", "D4" }.Select(address => interop.CellRange.GetCells(sheet, address)[0].Value));
        }

        [Fact]
        public void FormattingAndFiltersAreKeptInTheSavedFile()
        {
            // Formatting is set on all of A1:B2 and then cleared on A1 alone, so B2 below carries
            // every setting and A1 carries none. The Top border overrides the All border on the
            // top edge only.
            interop.CellRange.SetFormatting(sheet, "A1:B2", new CellFormatting
            {
                Alignment = new CellAlignmentStyle { Horizontal = ExcelCellHorizontalAlignment.Right, Vertical = ExcelCellVerticalAlignment.Top },
                Background = new CellBackgroundStyle { Color = "0, 255, 0", Pattern = ExcelCellPattern.Gray25 },
                Border = new CellBorder
                {
                    All = new CellBorderStyle { LineStyle = ExcelCellBorderLineStyle.Dash, Color = "0, 0, 255, 128" },
                    Top = new CellBorderStyle { LineStyle = ExcelCellBorderLineStyle.Double },
                },
                Font = new CellFontStyle { Name = "Arial", Bold = true, Color = "255, 0, 0", Size = 14 },
                MergeCells = true,
                NumberFormat = "0%",
            });
            interop.CellRange.ClearFormatting(sheet, "A1");

            // Each SetFilter replaces the previous filter, so every save shows only the operator
            // just set.
            foreach (ExcelFilterOperator filterOperator in Enum.GetValues(typeof(ExcelFilterOperator)))
            {
                interop.CellRange.SetFilter(sheet, "A1:B5", 2, filterOperator, "10", null);
                // This relies on every ExcelFilterOperator name matching an XlAutoFilterOperator
                // name once "xl" is put in front.
                Assert.Equal("xl" + filterOperator, Enum.GetName(typeof(XlAutoFilterOperator), (int)SaveSheet()["Filter"]["Operator"]));
            }

            var cells = SaveSheet()["Cells"].ToDictionary(cell => (string)cell["Address"], cell => cell["Format"]);
            Assert.Empty(cells["$A$1"]);
            var format = cells["$B$2"];
            Assert.Equal((int)XlHAlign.xlHAlignRight, (int)format["HorizontalAlignment"]);
            Assert.Equal((int)XlVAlign.xlVAlignTop, (int)format["VerticalAlignment"]);
            Assert.Equal((int)XlPattern.xlPatternGray25, (int)format["Interior.Pattern"]);
            Assert.Equal("0, 255, 0", (string)format["Interior.Color"]);
            // The left edge comes from the All border as Dash. The top edge is Double from the Top
            // border.
            Assert.Equal((int)XlLineStyle.xlDash, (int)format["Borders.xlEdgeLeft.LineStyle"]);
            Assert.Equal((int)XlLineStyle.xlDouble, (int)format["Borders.xlEdgeTop.LineStyle"]);
            // The four-part colour "0, 0, 255, 128" is saved as "128, 0, 0, 255", with its last
            // part moved to the front. Three-part colours such as the font's are saved as given.
            Assert.Equal("128, 0, 0, 255", (string)format["Borders.xlEdgeLeft.Color"]);
            Assert.Equal("Arial", (string)format["Font.Name"]);
            Assert.True((bool)format["Font.Bold"]);
            Assert.Equal("255, 0, 0", (string)format["Font.Color"]);
            Assert.Equal(14, (int)format["Font.Size"]);
            Assert.True((bool)format["MergeCells"]);
            Assert.Equal("0%", (string)format["NumberFormat"]);
        }

        [Fact]
        public void BadColoursAddressesAndLockedCellsAreRefused()
        {
            // A hex colour instead of comma-separated numbers ends in IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => interop.CellRange.SetFormatting(sheet, "A1", new CellFormatting { Font = new CellFontStyle { Color = "#FB8C00" } }));
            // Parts that are not numbers end in FormatException.
            Assert.Throws<FormatException>(() => interop.CellRange.SetFormatting(sheet, "A1", new CellFormatting { Background = new CellBackgroundStyle { Color = "red, green, blue" } }));
            // A dangling colon and a row 0 are both refused with COMException.
            Assert.Throws<COMException>(() => interop.CellRange.GetAddress(sheet, "B2:"));
            Assert.Throws<COMException>(() => interop.CellRange.GetCells(sheet, "A0"));

            // A1 is unlocked before protection, so after ProtectWorksheet writing A1 succeeds. A2
            // keeps its default lock, so writing it throws and leaves it null.
            interop.CellRange.SetFormatting(sheet, "A1", new CellFormatting { Locked = false });
            interop.Worksheet.ProtectWorksheet(sheet);
            interop.CellRange.SetValues(sheet, "A1", new[] { new object[] { "unlocked" } });
            Assert.Throws<COMException>(() => interop.CellRange.SetValues(sheet, "A2", new[] { new object[] { "locked" } }));
            Assert.Equal(new[] { "unlocked", null }, interop.CellRange.GetCells(sheet, "A1:A2").Select(cell => cell.Value));
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>
        /// Every call overwrites the same file and returns the JSON of the first saved sheet.
        /// </summary>
        private JToken SaveSheet()
        {
            interop.Workbook.SaveWorkbookAs(book, path);
            return JObject.Parse(File.ReadAllText(path))["Sheets"][0];
        }
    }
}
