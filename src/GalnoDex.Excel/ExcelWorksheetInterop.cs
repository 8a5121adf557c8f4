/*
 * Performs operations on a whole worksheet through COM interop: each method looks up the Worksheet
 * by its string object id through the ObjectManager, calls one Excel member on it, and logs a
 * message to the client. The whole-sheet clears work on worksheet.Cells and release that Range
 * afterwards. Delete also removes the id from the ObjectManager after Excel deletes the sheet.
 */
using Microsoft.Office.Interop.Excel;
using GalnoDex.Excel.Models;
using System;
using System.Runtime.InteropServices;

namespace GalnoDex.Excel
{
    public class ExcelWorksheetInterop
    {
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;


        public ExcelWorksheetInterop(ExcelInterop interop, ObjectManager objectManager)
        {
            this.interop = interop;
            this.objectManager = objectManager;
        }

        /// <summary>
        /// The parent workbook's window is activated through Helper before the sheet itself. The
        /// cast to _Worksheet is needed because Worksheet exposes Activate as both a method and an
        /// event, which makes a direct call ambiguous in C#.
        /// </summary>
        public void ActivateWorksheet(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            Helper.ActivateWorkbookWindow(worksheet.Parent);

            ((_Worksheet)worksheet).Activate();

            interop.LogMessageToClient("Activated worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
        }

        public void CalculateWorksheet(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            // The log is sent before Calculate runs, so it appears even if the calculation throws.
            interop.LogMessageToClient("Calculated worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);

            worksheet.Calculate();
        }

        public void ClearAllCellValues(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            // worksheet.Cells spans every cell on the sheet, so the clears below act on the whole
            // worksheet.
            var range = worksheet.Cells;

            try
            {
                range.ClearContents();

                interop.LogMessageToClient("Cleared all cell values on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        public void ClearAllCellFormatting(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = worksheet.Cells;

            try
            {
                range.ClearFormats();

                interop.LogMessageToClient("Cleared all cell formatting on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        public void ClearAllCells(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var range = worksheet.Cells;

            try
            {
                range.Clear();

                interop.LogMessageToClient("Cleared all cells on worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
            }
            finally
            {
                if (range != null) { Helper.CleanUpComObject(range); }
            }
        }

        public void Delete(string worksheetObjectId)
        {
            // The name is read before Delete because the deleted sheet's COM object can no longer
            // supply it for the log. The id must parse as a GUID; if it does not, Guid.Parse
            // throws after the sheet is already gone.
            Worksheet worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            var name = worksheet.Name;
            worksheet.Delete();

            objectManager.RemoveObjectById(Guid.Parse(worksheetObjectId));

            interop.LogMessageToClient("Deleted worksheet " + name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);
        }

        public string GetName(string worksheetObjectId)
        {
            var name = objectManager.GetWorksheetObjectById(worksheetObjectId).Name;

            interop.LogMessageToClient("Got worksheet name " + name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);

            return name;
        }

        /// <summary>
        /// Returns the same id it was given; the lookup and the log message are its only other
        /// effects.
        /// </summary>
        public string GetWorksheetById(string objectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(objectId);

            interop.LogMessageToClient("Got worksheet " + worksheet.Name + " with id " + objectId, LogMessagePayloadType.Info);

            return objectId;
        }

        public void ProtectWorksheet(string worksheetObjectId)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            // Logged before Protect is called, and Protect is called without a password.
            interop.LogMessageToClient("Protected worksheet " + worksheet.Name + " with id " + worksheetObjectId, LogMessagePayloadType.Info);

            // Protect the worksheet.
            worksheet.Protect();
        }

        public void SetName(string worksheetObjectId, string newName)
        {
            var worksheet = objectManager.GetWorksheetObjectById(worksheetObjectId);

            // Excel rejects a sheet name it does not accept by throwing, in which case no log
            // message is sent.
            worksheet.Name = newName;

            interop.LogMessageToClient("Set worksheet name to " + newName + " on worksheet with id " + worksheetObjectId, LogMessagePayloadType.Info);
        }
    }
}
