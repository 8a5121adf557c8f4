/*
 * Exposes workbook-level Excel operations addressed by string object IDs. Each method resolves the
 * workbook through the shared ObjectManager, acts on it through COM interop, logs an info message
 * to the client, and returns an ID or a plain value. Worksheets reached here are registered with
 * ObjectManager and handed back as ID strings, so callers never hold COM references. Temporary COM
 * collections and windows are released in finally blocks. Workbooks themselves stay with
 * ObjectManager until CloseWorkbook removes their entry.
 */
using GalnoDex.Excel.Models;
using System;
using System.Collections.Generic;

namespace GalnoDex.Excel
{
    /// <summary>
    /// Holds no per-workbook state of its own; every call looks up its workbook from ObjectManager
    /// by ID.
    /// </summary>
    public class ExcelWorkbookInterop
    {
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelWorkbookInterop(ExcelInterop interop, ObjectManager objectManager)
        {
            this.interop = interop;
            this.objectManager = objectManager;
        }

        public void ActivateWorkbook(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Helper.ActivateWorkbookWindow(workbook);

            interop.LogMessageToClient($"Activated workbook {workbook.Name} with id {workbookObjectId}", LogMessagePayloadType.Info);
        }

        public string AddWorksheet(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Microsoft.Office.Interop.Excel.Sheets sheets = null;

            try
            {
                sheets = workbook.Worksheets;

                // Sheets.Add with no arguments inserts the new sheet before the active sheet. The
                // result is registered so the caller receives an ID rather than the COM object.
                var newWorksheet = sheets.Add() as Microsoft.Office.Interop.Excel.Worksheet;

                var newWorksheetId = objectManager.AddObject(newWorksheet, ObjectMapItemType.Worksheet);

                interop.LogMessageToClient($"Added worksheet {newWorksheet.Name} with id {newWorksheetId} to workbook with id {workbookObjectId}", LogMessagePayloadType.Info);

                return newWorksheetId.ToString();
            }
            finally
            {
                // Only the Sheets collection wrapper is released here. The new worksheet reference
                // is not released because it has been handed to ObjectManager.
                if (sheets != null) { Helper.CleanUpComObject(sheets); }
            }
        }

        public void CalculateWorkbook(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            // Application.Calculate recalculates every open workbook in this Excel instance, not
            // only this one. The workbook only supplies the Application reference.
            workbook.Application.Calculate();

            interop.LogMessageToClient($"Calculated workbook {workbook.Name} with id {workbookObjectId}", LogMessagePayloadType.Info);
        }

        public void CloseWorkbook(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            // The name is captured before Close so the log line can still report it once the
            // workbook is gone.
            var name = workbook.Name;

            workbook.Close();

            // The map entry is removed only after Close succeeds, and the ID string must parse as
            // a GUID.
            objectManager.RemoveObjectById(Guid.Parse(workbookObjectId));

            interop.LogMessageToClient($"Closed workbook {name} with id {workbookObjectId}", LogMessagePayloadType.Info);
        }

        public string GetActiveWorksheet(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            // If the active sheet is a chart sheet, this cast to Worksheet throws
            // InvalidCastException.
            var worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.ActiveSheet;

            var objectId = objectManager.AddObject(worksheet, ObjectMapItemType.Worksheet);

            interop.LogMessageToClient($"Got worksheet {worksheet.Name} with id {objectId} in workbook with id {workbookObjectId}", LogMessagePayloadType.Info);

            return objectId.ToString();
        }

        public string GetCalculationMode(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            // Calculation is an Application-wide setting, so every workbook open in the same Excel
            // instance reports the same mode.
            var calculationMode = workbook.Application.Calculation;

            string calculationModeString;

            // For example, xlCalculationManual becomes "Manual". Any value outside the three
            // listed members raises AdapterException instead of returning a string.
            switch (calculationMode)
            {
                case Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual:
                    calculationModeString = "Manual";
                    break;
                case Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationAutomatic:
                    calculationModeString = "Automatic";
                    break;
                case Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationSemiautomatic:
                    calculationModeString = "Semiautomatic";
                    break;
                default:
                    throw new AdapterException("Unexpected calculation mode");
            }

            interop.LogMessageToClient($"Got workbook calculation mode {calculationModeString} with id {workbookObjectId}", LogMessagePayloadType.Info);

            return calculationModeString;
        }

        public string GetFilePath(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            string filePath = null;
            // An unsaved workbook such as "Book1" has an empty Path and a FullName of just
            // "Book1", so null is returned. A saved workbook returns its full path.
            if (!String.IsNullOrEmpty(workbook.Path))
            {
                filePath = workbook.FullName;
            }

            interop.LogMessageToClient($"Got workbook file path '{filePath}' with id {workbookObjectId}", LogMessagePayloadType.Info);

            return filePath;
        }

        public string GetName(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            var name = workbook.Name;

            interop.LogMessageToClient($"Got workbook name {name} with id {workbookObjectId}", LogMessagePayloadType.Info);

            return name;
        }

        public WindowBounds GetWindowBounds(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Microsoft.Office.Interop.Excel.Windows windows = null;
            Microsoft.Office.Interop.Excel.Window window = null;

            try
            {
                windows = workbook.Windows;
                // COM collections are 1-based, so this is the workbook's first window. Any extra
                // windows opened on the same workbook are ignored.
                window = windows[1];

                // Excel reports these window dimensions in points.
                var height = window.Height;
                var left = window.Left;
                var top = window.Top;
                var width = window.Width;

                interop.LogMessageToClient($"Got workbook window bounds: height: {height}; left: {left}; top: {top}; width: {width} with id {workbookObjectId}", LogMessagePayloadType.Info);

                return new WindowBounds
                {
                    Height = height,
                    Left = left,
                    Top = top,
                    Width = width,
                };
            }
            finally
            {
                // The window is released before its parent Windows collection, in reverse order of
                // acquisition, so no wrapper is left holding an Excel reference.
                if (window != null) { Helper.CleanUpComObject(window); }
                if (windows != null) { Helper.CleanUpComObject(windows); }
            }
        }

        /// <summary>
        /// The same ID comes back unchanged. The lookup confirms that the ID resolves to a workbook
        /// and lets its name be logged.
        /// </summary>
        public string GetWorkbookById(string objectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(objectId);

            interop.LogMessageToClient($"Got workbook {workbook.Name} with id {objectId}", LogMessagePayloadType.Info);

            return objectId;
        }

        public string GetWorksheetByName(string workbookObjectId, string worksheetName)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Microsoft.Office.Interop.Excel.Sheets sheets = null;

            try
            {
                sheets = workbook.Worksheets;

                // Workbook.Worksheets holds only worksheets, so the cast holds for any name it
                // finds. An unknown name makes the indexer throw a COM exception before anything
                // is registered.
                var worksheet = (Microsoft.Office.Interop.Excel.Worksheet)sheets[worksheetName];

                var objectId = objectManager.AddObject(worksheet, ObjectMapItemType.Worksheet);

                interop.LogMessageToClient($"Got worksheet {worksheet.Name} with id {objectId} in workbook with id {workbookObjectId}", LogMessagePayloadType.Info);

                return objectId.ToString();
            }
            finally
            {
                if (sheets != null) { Helper.CleanUpComObject(sheets); }
            }
        }

        public string[] GetWorksheets(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Microsoft.Office.Interop.Excel.Sheets sheets = null;

            try
            {
                sheets = workbook.Worksheets;

                var worksheetIds = new List<string>();

                // Enumeration follows Excel's tab order and leaves out chart sheets. Each
                // worksheet reference is kept rather than released because ObjectManager now owns
                // it.
                foreach (Microsoft.Office.Interop.Excel.Worksheet worksheet in sheets)
                {
                    worksheetIds.Add(objectManager.AddObject(worksheet, ObjectMapItemType.Worksheet).ToString());
                }

                interop.LogMessageToClient($"Got {worksheetIds.Count} worksheet(s) in workbook with id {workbookObjectId}", LogMessagePayloadType.Info);

                return worksheetIds.ToArray();
            }
            finally
            {
                if (sheets != null) { Helper.CleanUpComObject(sheets); }
            }
        }

        public string SaveWorkbook(string workbookObjectId)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            workbook.Save();

            // FullName is read after Save so the returned path reflects where the file now lives.
            var filePath = workbook.FullName;

            interop.LogMessageToClient($"Saved workbook with id {workbookObjectId} to {filePath}", LogMessagePayloadType.Info);

            return filePath;
        }

        public string SaveWorkbookAs(string workbookObjectId, string filePath)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            workbook.SaveAs(filePath);

            // FullName is read after SaveAs because Excel can alter the given path. For example,
            // it may append an extension when the name has none, and the caller gets the path
            // actually used.
            var savedFilePath = workbook.FullName;

            interop.LogMessageToClient($"Saved workbook with id {workbookObjectId} to {savedFilePath}", LogMessagePayloadType.Info);

            return savedFilePath;
        }

        public void SetWindowBounds(string workbookObjectId, WindowBounds newWindowBounds)
        {
            var workbook = objectManager.GetWorkbookObjectById(workbookObjectId);

            Microsoft.Office.Interop.Excel.Windows windows = null;
            Microsoft.Office.Interop.Excel.Window window = null;

            try
            {
                windows = workbook.Windows;
                window = windows[1];

                // Only bounds that have a value are applied. Passing only Width = 800 resizes the
                // width and leaves Height, Left and Top as they were.
                if (newWindowBounds.Height.HasValue) { window.Height = (double)newWindowBounds.Height; }
                if (newWindowBounds.Left.HasValue) { window.Left = (double)newWindowBounds.Left; }
                if (newWindowBounds.Top.HasValue) { window.Top = (double)newWindowBounds.Top; }
                if (newWindowBounds.Width.HasValue) { window.Width = (double)newWindowBounds.Width; }

                interop.LogMessageToClient($"Set window bounds on workbook {workbook.Name} with id {workbookObjectId}", LogMessagePayloadType.Info);
            }
            finally
            {
                if (window != null) { Helper.CleanUpComObject(window); }
                if (windows != null) { Helper.CleanUpComObject(windows); }
            }
        }
    }
}
