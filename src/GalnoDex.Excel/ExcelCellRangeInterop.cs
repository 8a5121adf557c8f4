/*
 * Carries out cell-range operations on Excel worksheets through COM interop. Each public method
 * looks up a Worksheet by its string object id through the ObjectManager and turns the address
 * string into a Range with GetRangeFromAddress. It then performs one action (clear, read, name,
 * filter, format or write values), logs a message to the client through ExcelInterop, and releases
 * the COM objects it obtained in a finally block. The private Get* methods translate model enums
 * into Excel interop enums, falling back to a fixed default for any value without a case, and
 * GetColor parses a color string. SetFormatting fans out to SetAlignment, SetAllBorders and
 * SetBorder, which apply only the parts of the formatting model that are set.
 */
using Microsoft.Office.Interop.Excel;
using GalnoDex.Excel.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GalnoDex.Excel
{
    public partial class ExcelCellRangeInterop
    {
        /// <summary>
        /// Used in this class only to send log messages to the client after an operation succeeds.
        /// </summary>
        private readonly ExcelInterop interop;
        /// <summary>
        /// Resolves the worksheet id strings passed to every public method into Worksheet COM
        /// objects.
        /// </summary>
        private readonly ObjectManager objectManager;


        public ExcelCellRangeInterop(ExcelInterop interop, ObjectManager objectManager)
        {
            this.interop = interop;
            this.objectManager = objectManager;
        }

        public void Clear(string worksheetObjectId, string address)
        {
            // The worksheet is never passed to CleanUpComObject here; only the Range created in
            // this method is released.
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            // The range is fetched before the try block, so if the address cannot be resolved and
            // the indexer throws, there is nothing yet to release.
            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // Range.Clear removes both contents and formatting, unlike ClearFormatting and
                // ClearValues, which each remove only one of the two.
                range.Clear();

                interop.LogMessageToClient("Cleared cells " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        public void ClearFormatting(string worksheetObjectId, string address)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // ClearFormats resets formatting but keeps the cell values and formulas.
                range.ClearFormats();

                interop.LogMessageToClient("Cleared formatting for cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        public void ClearValues(string worksheetObjectId, string address)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // ClearContents removes values and formulas but keeps the formatting.
                range.ClearContents();

                interop.LogMessageToClient("Cleared value(s) for cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        /// <summary>
        /// Returns Excel's normalized form of the address rather than the input string, for example
        /// "a1:b2" comes back as "$A$1:$B$2" because Range.Address defaults to absolute references.
        /// </summary>
        public string GetAddress(string worksheetObjectId, string address)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // The finally block runs after Address has been read, so the returned string stays
                // valid even though the range is released before the caller receives it.
                return range.Address;
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        /// <summary>
        /// Maps the model's border line style to Excel's; any value without a case, like None,
        /// yields xlLineStyleNone.
        /// </summary>
        private XlLineStyle GetBorderLineStyle(ExcelCellBorderLineStyle lineStyle)
        {
            switch (lineStyle)
            {
                case ExcelCellBorderLineStyle.Continuous:
                    return XlLineStyle.xlContinuous;
                case ExcelCellBorderLineStyle.Dash:
                    return XlLineStyle.xlDash;
                case ExcelCellBorderLineStyle.DashDot:
                    return XlLineStyle.xlDashDot;
                case ExcelCellBorderLineStyle.DashDotDot:
                    return XlLineStyle.xlDashDotDot;
                case ExcelCellBorderLineStyle.Dot:
                    return XlLineStyle.xlDot;
                case ExcelCellBorderLineStyle.Double:
                    return XlLineStyle.xlDouble;
                case ExcelCellBorderLineStyle.SlantDashDot:
                    return XlLineStyle.xlSlantDashDot;
                case ExcelCellBorderLineStyle.None:
                    return XlLineStyle.xlLineStyleNone;
            }

            return XlLineStyle.xlLineStyleNone;
        }

        public Cell[] GetCells(string worksheetObjectId, string address)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // Reading the cells is delegated to Helper.GetCellsFromRangeObject; this method
                // only converts its list to an array and logs.
                List<Cell> cells = Helper.GetCellsFromRangeObject(range);

                interop.LogMessageToClient("Got cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);

                return cells.ToArray();
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        /// <summary>
        /// Parses a color from numbers separated by commas and/or spaces, with empty parts dropped.
        /// Three parts are read as R, G, B, giving an opaque color: "255, 0, 0" becomes red with
        /// alpha 255. Four parts are read as R, G, B, A, so "0,0,255,128" becomes blue with alpha
        /// 128. int.Parse throws on non-numeric parts, FromArgb throws on values outside 0–255, and
        /// one or two parts throw when index 3 is read.
        /// </summary>
        private Color GetColor(string color)
        {
            var rgbaVals = color.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (rgbaVals.Length == 3)
            {
                return Color.FromArgb(int.Parse(rgbaVals[0]), int.Parse(rgbaVals[1]), int.Parse(rgbaVals[2]));
            }
            return Color.FromArgb(int.Parse(rgbaVals[3]), int.Parse(rgbaVals[0]), int.Parse(rgbaVals[1]), int.Parse(rgbaVals[2]));
        }

        /// <summary>
        /// Any horizontal alignment without a case falls back to xlHAlignGeneral.
        /// </summary>
        private XlHAlign GetHAlign(ExcelCellHorizontalAlignment hAlign)
        {
            switch (hAlign)
            {
                case ExcelCellHorizontalAlignment.Center:
                    return XlHAlign.xlHAlignCenter;
                case ExcelCellHorizontalAlignment.CenterAcrossSelection:
                    return XlHAlign.xlHAlignCenterAcrossSelection;
                case ExcelCellHorizontalAlignment.Distributed:
                    return XlHAlign.xlHAlignDistributed;
                case ExcelCellHorizontalAlignment.Fill:
                    return XlHAlign.xlHAlignFill;
                case ExcelCellHorizontalAlignment.General:
                    return XlHAlign.xlHAlignGeneral;
                case ExcelCellHorizontalAlignment.Justify:
                    return XlHAlign.xlHAlignJustify;
                case ExcelCellHorizontalAlignment.Left:
                    return XlHAlign.xlHAlignLeft;
                case ExcelCellHorizontalAlignment.Right:
                    return XlHAlign.xlHAlignRight;
            }

            return XlHAlign.xlHAlignGeneral;
        }

        /// <summary>
        /// Returns the local names of the workbook's defined names that refer to exactly this range
        /// on this worksheet. A name covering a larger or overlapping range does not match, because
        /// the comparison is on the full address string.
        /// </summary>
        public string[] GetNames(string worksheetObjectId, string address)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);
            var range = GetRangeFromAddress(worksheet, address);

            List<string> results = new List<string>();

            Names names = null;

            try
            {
                // The worksheet's Parent is cast to Workbook, so the Names collection searched is
                // that of the workbook holding the sheet.
                names = ((Workbook)worksheet.Parent).Names;

                foreach (Name name in names)
                {
                    Range rangeItem = null;

                    try
                    {
                        rangeItem = name.RefersToRange;

                        // Address alone carries no sheet name, so the sheet-name check keeps a
                        // name on the same cells of another sheet from matching.
                        if (range.Address == rangeItem.Address && rangeItem.Worksheet.Name == worksheet.Name)
                        {
                            results.Add(name.NameLocal);
                        }
                    }
                    catch (COMException)
                    {
                        // the name refers to a constant, a formula or a deleted sheet, not to a range
                    }
                    finally
                    {
                        // Both COM objects created in this iteration are released before moving on
                        // to the next name, whether the name matched, did not match or threw.
                        if (rangeItem != null) { Helper.CleanUpComObject(rangeItem); }
                        if (name != null) { Helper.CleanUpComObject(name); }
                    }
                }
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
                // The names collection is released only after the loop has finished with it.
                if (names != null) { Helper.CleanUpComObject(names); }
            }

            var nameVals = results.ToArray();

            // The log is written after all COM objects are released; with no matches it shows an
            // empty quoted list ''.
            interop.LogMessageToClient("Got cell range " + address + " names '" + string.Join("', '", nameVals) + "' on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);

            return nameVals;
        }

        /// <summary>
        /// Any pattern without a case falls back to xlPatternNone.
        /// </summary>
        private XlPattern GetPattern(ExcelCellPattern pattern)
        {
            switch (pattern)
            {
                case ExcelCellPattern.Automatic:
                    return XlPattern.xlPatternAutomatic;
                case ExcelCellPattern.Checker:
                    return XlPattern.xlPatternChecker;
                case ExcelCellPattern.CrissCross:
                    return XlPattern.xlPatternCrissCross;
                case ExcelCellPattern.Down:
                    return XlPattern.xlPatternDown;
                case ExcelCellPattern.Gray16:
                    return XlPattern.xlPatternGray16;
                case ExcelCellPattern.Gray25:
                    return XlPattern.xlPatternGray25;
                case ExcelCellPattern.Gray50:
                    return XlPattern.xlPatternGray50;
                case ExcelCellPattern.Gray75:
                    return XlPattern.xlPatternGray75;
                case ExcelCellPattern.Gray8:
                    return XlPattern.xlPatternGray8;
                case ExcelCellPattern.Grid:
                    return XlPattern.xlPatternGrid;
                case ExcelCellPattern.Horizontal:
                    return XlPattern.xlPatternHorizontal;
                case ExcelCellPattern.LightDown:
                    return XlPattern.xlPatternLightDown;
                case ExcelCellPattern.LightHorizontal:
                    return XlPattern.xlPatternLightHorizontal;
                case ExcelCellPattern.LightUp:
                    return XlPattern.xlPatternLightUp;
                case ExcelCellPattern.LightVertical:
                    return XlPattern.xlPatternLightVertical;
                case ExcelCellPattern.LinearGradient:
                    return XlPattern.xlPatternLinearGradient;
                case ExcelCellPattern.None:
                    return XlPattern.xlPatternNone;
                case ExcelCellPattern.RectangularGradient:
                    return XlPattern.xlPatternRectangularGradient;
                case ExcelCellPattern.SemiGray75:
                    return XlPattern.xlPatternSemiGray75;
                case ExcelCellPattern.Solid:
                    return XlPattern.xlPatternSolid;
                case ExcelCellPattern.Up:
                    return XlPattern.xlPatternUp;
                case ExcelCellPattern.Vertical:
                    return XlPattern.xlPatternVertical;
            }

            return XlPattern.xlPatternNone;
        }

        /// <summary>
        /// Passes the address straight to the worksheet's Range indexer, which also accepts defined
        /// names; an address Excel cannot resolve makes the indexer throw a COMException.
        /// </summary>
        private Range GetRangeFromAddress(Worksheet worksheet, string address)
        {
            return worksheet.Range[address];
        }

        /// <summary>
        /// Unlike the other mappers, the fallback here is xlVAlignCenter, not a "none" or "general"
        /// value.
        /// </summary>
        private XlVAlign GetVAlign(ExcelCellVerticalAlignment vAlign)
        {
            switch (vAlign)
            {
                case ExcelCellVerticalAlignment.Bottom:
                    return XlVAlign.xlVAlignBottom;
                case ExcelCellVerticalAlignment.Center:
                    return XlVAlign.xlVAlignCenter;
                case ExcelCellVerticalAlignment.Distributed:
                    return XlVAlign.xlVAlignDistributed;
                case ExcelCellVerticalAlignment.Justify:
                    return XlVAlign.xlVAlignJustify;
                case ExcelCellVerticalAlignment.Top:
                    return XlVAlign.xlVAlignTop;
            }

            return XlVAlign.xlVAlignCenter;
        }

        /// <summary>
        /// A null alignment changes nothing, and each axis is set only when given, so an unset axis
        /// keeps its current alignment.
        /// </summary>
        private void SetAlignment(Range cells, CellAlignmentStyle alignment)
        {
            if (alignment == null) { return; }

            if (alignment.Horizontal.HasValue)
            {
                cells.HorizontalAlignment = GetHAlign(alignment.Horizontal.Value);
            }
            if (alignment.Vertical.HasValue)
            {
                cells.VerticalAlignment = GetVAlign(alignment.Vertical.Value);
            }
        }

        /// <summary>
        /// Each outer edge uses its own style if set and otherwise the All style; for example Left
        /// = null with All set gives the left edge the All style. The inside lines do not fall back
        /// to All, so All alone draws only the outline.
        /// </summary>
        private void SetAllBorders(Range range, CellBorder newBorder)
        {
            if (newBorder == null) { return; }

            SetBorder(range, XlBordersIndex.xlEdgeLeft, newBorder.Left ?? newBorder.All);
            SetBorder(range, XlBordersIndex.xlEdgeRight, newBorder.Right ?? newBorder.All);
            SetBorder(range, XlBordersIndex.xlEdgeTop, newBorder.Top ?? newBorder.All);
            SetBorder(range, XlBordersIndex.xlEdgeBottom, newBorder.Bottom ?? newBorder.All);
            SetBorder(range, XlBordersIndex.xlInsideHorizontal, newBorder.HorizontalLines);
            SetBorder(range, XlBordersIndex.xlInsideVertical, newBorder.VerticalLines);
        }

        /// <summary>
        /// A null style leaves that border untouched, and within a style, an unset LineStyle or
        /// Color leaves that attribute as it was.
        /// </summary>
        private void SetBorder(Range range, XlBordersIndex bordersIndex, CellBorderStyle newBorderStyle)
        {
            if (newBorderStyle == null) { return; }

            var border = range.Borders[bordersIndex];

            try
            {
                if (newBorderStyle.LineStyle.HasValue)
                {
                    border.LineStyle = GetBorderLineStyle(newBorderStyle.LineStyle.Value);
                }
                if (newBorderStyle.Color != null)
                {
                    border.Color = GetColor(newBorderStyle.Color);
                }
            }
            finally
            {
                if (border != null) { Helper.CleanUpComObject(border); }
            }
        }

        /// <summary>
        /// The filter operator is converted by a numeric cast, so each ExcelFilterOperator value
        /// must share its number with the intended XlAutoFilterOperator. columnIndex is Excel's
        /// 1-based field number counted from the left edge of the range.
        /// </summary>
        public void SetFilter(string worksheetObjectId, string address, int columnIndex, ExcelFilterOperator filterOperator, string criteria1, string criteria2, bool? visibleDropDown = true)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // Arguments follow AutoFilter's order: field, first criterion, operator, second
                // criterion, and whether the drop-down arrow is shown.
                range.AutoFilter(columnIndex, criteria1, (XlAutoFilterOperator)filterOperator, criteria2, visibleDropDown);

                interop.LogMessageToClient("Added filter for cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        /// <summary>
        /// Applies each part of the formatting model that is set and leaves the rest of the cells'
        /// formatting as it was. formatting itself is dereferenced without a check, so it must not
        /// be null.
        /// </summary>
        public void SetFormatting(string worksheetObjectId, string address, CellFormatting formatting)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            Range cells = null;
            Microsoft.Office.Interop.Excel.Font font = null;
            Microsoft.Office.Interop.Excel.Interior interior = null;

            try
            {
                // Alignment, font, background, shrink-to-fit, merging and number format are set
                // through range.Cells, while borders and Locked are set on range itself; both
                // cover the same cells.
                cells = range.Cells;

                // Settings are written one after another to the live workbook, so if a later step
                // throws, for example on a malformed color string, the steps before it stay
                // applied.
                SetAlignment(cells, formatting.Alignment);
                SetAllBorders(range, formatting.Border);

                var fontStyle = formatting.Font;
                if (fontStyle != null)
                {
                    // The Font object is held in a variable so the finally block can release it.
                    font = cells.Font;

                    if (fontStyle.Name != null)
                    {
                        cells.Font.Name = fontStyle.Name;
                    }
                    if (fontStyle.Italic.HasValue)
                    {
                        font.Italic = fontStyle.Italic.Value;
                    }
                    if (fontStyle.Bold.HasValue)
                    {
                        font.Bold = fontStyle.Bold.Value;
                    }
                    if (fontStyle.Color != null)
                    {
                        font.Color = GetColor(fontStyle.Color);
                    }
                    if (fontStyle.Size.HasValue)
                    {
                        font.Size = fontStyle.Size.Value;
                    }
                }

                var background = formatting.Background;
                if (background != null)
                {
                    // The Interior object is kept for release in the finally block, just like the
                    // font.
                    interior = cells.Interior;

                    if (background.Color != null)
                    {
                        interior.Color = GetColor(background.Color);
                    }
                    if (background.Pattern.HasValue)
                    {
                        interior.Pattern = GetPattern(background.Pattern.Value);
                    }
                }

                if (formatting.ShrinkToFit.HasValue)
                {
                    cells.ShrinkToFit = formatting.ShrinkToFit.Value;
                }
                if (formatting.Locked.HasValue)
                {
                    range.Locked = formatting.Locked.Value;
                }
                if (formatting.MergeCells.HasValue)
                {
                    // Setting MergeCells to true merges the whole range into one cell, and false
                    // unmerges it.
                    cells.MergeCells = formatting.MergeCells.Value;
                }
                if (formatting.NumberFormat != null)
                {
                    // The number format string is passed to Excel unchanged, so it uses Excel's
                    // format-code syntax.
                    cells.NumberFormat = formatting.NumberFormat;
                }

                interop.LogMessageToClient("Set formatting for cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                // Every COM object this method obtained is released, including those that stayed
                // null when their part of the formatting was absent.
                if (range != null) { Helper.CleanUpComObject(range); }

                if (cells != null) { Helper.CleanUpComObject(cells); }
                if (font != null) { Helper.CleanUpComObject(font); }
                if (interior != null) { Helper.CleanUpComObject(interior); }
            }
        }

        public void SetName(string worksheetObjectId, string address, string newName)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // Assigning Range.Name defines a workbook name that refers to this range, which
                // GetNames will then find for the same address.
                range.Name = newName;

                interop.LogMessageToClient("Set name for cell range " + address + " to " + newName + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        /// <summary>
        /// Writes each value to its own cell in a separate COM call. With address "B2:D3" and
        /// valuesMap [[1, 2], [3]], B2 = 1, C2 = 2 and B3 = 3, and the other cells are left
        /// unchanged. Cells indexing is relative to the range's top-left cell and is not bounded by
        /// the range's size, so a larger map writes past the address.
        /// </summary>
        public void SetValues(string worksheetObjectId, string address, object[][] valuesMap)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = GetRangeFromAddress(worksheet, address);

            try
            {
                // valuesMap is indexed as [row][column] from the range's top-left cell; rows may differ in length
                for (int row = 0; row < valuesMap.Length; row++)
                {
                    for (int column = 0; column < valuesMap[row].Length; column++)
                    {
                        // Excel's Cells indexer is 1-based, hence the +1 on both loop counters.
                        var cell = (Range)range.Cells[row + 1, column + 1];

                        try
                        {
                            cell.Value = valuesMap[row][column];
                        }
                        finally
                        {
                            // Each cell's COM object is released right after its value is written,
                            // even if the write throws.
                            Helper.CleanUpComObject(cell);
                        }
                    }
                }

                interop.LogMessageToClient("Set values for cell range " + address + " on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }
    }
}
