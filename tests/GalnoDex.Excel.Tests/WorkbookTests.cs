/*
 * Runs ExcelInterop against a live Excel through COM. Workbooks are created through the
 * Application adapter, then worked on by string id through the Workbook, Worksheet and CellRange
 * adapters, and each test checks results, exceptions and log lines. xUnit builds a new instance
 * for each test, so every test gets its own ObjectManager, interop and log. The ObjectManager
 * resolves ids to COM objects.
 */
using GalnoDex.Excel.Models;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace GalnoDex.Excel.Tests
{
    /// <summary>
    /// Application, workbook and worksheet jobs through ExcelInterop, made as Program makes it
    /// </summary>
    public class WorkbookTests
    {
        /// <summary>
        /// Handed to the interop, but kept here too so a test can reach a COM workbook directly and
        /// bypass the adapter.
        /// </summary>
        private readonly ObjectManager objectManager = new ObjectManager();
        private readonly ExcelInterop interop;
        /// <summary>
        /// Gathers every message the interop reports; the message type is dropped, and tests assert
        /// exact text.
        /// </summary>
        private readonly List<string> log = new List<string>();

        public WorkbookTests()
        {
            interop = new ExcelInterop(objectManager);
            // The hook is set before any test runs, so messages from every call are captured.
            interop.LogMessageToClient = (message, type) => log.Add(message);
        }

        [Fact]
        public void WorksheetsAreAddedFoundRenamedActivatedClearedAndDeleted()
        {
            var book = interop.Application.CreateWorkbook();
            // Each CreateWorkbook call yields a distinct id, even in the same Excel.
            Assert.NotEqual(book, interop.Application.CreateWorkbook());
            var sheet1 = interop.Workbook.GetActiveWorksheet(book);

            var sheet2 = interop.Workbook.AddWorksheet(book);
            Assert.Equal(sheet2, interop.Workbook.GetActiveWorksheet(book));
            // The added sheet becomes active and is listed ahead of the original one.
            Assert.Equal(new[] { sheet2, sheet1 }, interop.Workbook.GetWorksheets(book));
            Assert.Equal(sheet1, interop.Workbook.GetWorksheetByName(book, "Sheet1"));
            Assert.Equal(sheet2, interop.Worksheet.GetWorksheetById(sheet2));

            interop.Worksheet.SetName(sheet2, "Totals");
            Assert.Equal("Totals", interop.Worksheet.GetName(sheet2));

            interop.Worksheet.ActivateWorksheet(sheet1);
            Assert.Equal(sheet1, interop.Workbook.GetActiveWorksheet(book));
            interop.Worksheet.CalculateWorksheet(sheet1);
            interop.Workbook.CalculateWorkbook(book);

            // Values are rows of columns, so one row holding one value fills only A1.
            interop.CellRange.SetValues(sheet1, "A1", new[] { new object[] { "a" } });
            interop.Worksheet.ClearAllCellValues(sheet1);
            // GetCells returns a list, and index 0 here is A1.
            Assert.Null(interop.CellRange.GetCells(sheet1, "A1")[0].Value);
            interop.CellRange.SetValues(sheet1, "A1", new[] { new object[] { "a" } });
            interop.Worksheet.ClearAllCells(sheet1);
            Assert.Null(interop.CellRange.GetCells(sheet1, "A1")[0].Value);

            // cleared formatting locks the cell again, which protection then guards
            interop.CellRange.SetFormatting(sheet1, "A1", new CellFormatting { Locked = false });
            interop.Worksheet.ClearAllCellFormatting(sheet1);
            interop.Worksheet.ProtectWorksheet(sheet1);
            // A1 is locked again after the formatting clear, so writing it on the protected sheet
            // fails, and the COMException reaches the caller unwrapped.
            Assert.Throws<COMException>(() => interop.CellRange.SetValues(sheet1, "A1", new[] { new object[] { "a" } }));

            interop.Worksheet.Delete(sheet2);
            Assert.Equal(new[] { sheet1 }, interop.Workbook.GetWorksheets(book));
            // The deleted sheet's id no longer resolves; the log line names the sheet by the name
            // it had when deleted.
            Assert.Throws<AdapterException>(() => interop.Worksheet.GetName(sheet2));
            Assert.Contains("Deleted worksheet Totals with id " + sheet2, log);
        }

        [Fact]
        public void WorkbookIsSavedClosedAndOpenedAgainUnderItsId()
        {
            var book = interop.Application.CreateWorkbook();
            Assert.Equal(book, interop.Workbook.GetWorkbookById(book));
            Assert.Equal("Automatic", interop.Workbook.GetCalculationMode(book));
            // An unsaved workbook has no path, so null is returned.
            Assert.Null(interop.Workbook.GetFilePath(book));

            interop.Workbook.SetWindowBounds(book, new WindowBounds { Left = 10, Width = 300 });
            var bounds = interop.Workbook.GetWindowBounds(book);
            // Only Left and Width were set, so only those two are compared.
            Assert.Equal(new double?[] { 10, 300 }, new[] { bounds.Left, bounds.Width });

            interop.Workbook.AddWorksheet(book);
            interop.Workbook.AddWorksheet(book);
            // Names are taken before saving so the reopened workbook can be checked for the same
            // sheets in the same order.
            var sheetNames = interop.Workbook.GetWorksheets(book).Select(interop.Worksheet.GetName).ToList();

            // A GUID file name keeps runs from clashing; the file is deleted at the end.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            Assert.Equal(path, interop.Workbook.SaveWorkbookAs(book, path));
            Assert.Equal(path, interop.Workbook.GetFilePath(book));
            Assert.Equal(Path.GetFileName(path), interop.Workbook.GetName(book));

            interop.Workbook.CloseWorkbook(book);
            Assert.Throws<AdapterException>(() => interop.Workbook.GetName(book));

            // Reopening the saved file gives back the id the workbook had before it was closed.
            Assert.Equal(book, interop.Application.OpenWorkbook(path));
            Assert.Equal(sheetNames, interop.Workbook.GetWorksheets(book).Select(interop.Worksheet.GetName));
            interop.Workbook.ActivateWorkbook(book);
            Assert.Equal(path, interop.Workbook.SaveWorkbook(book));
            File.Delete(path);
        }

        [Fact]
        public void RunningExcelsWorkbooksAreFoundUntilItQuits()
        {
            var books = new HashSet<string> { interop.Application.CreateWorkbook(), interop.Application.CreateWorkbook() };
            // Sets ignore order, and subset allows for other workbooks already open in Excel.
            Assert.Subset(new HashSet<string>(interop.Application.GetWorkbooks()), books);

            interop.Application.QuitApplication(false);
            Assert.Contains("Quit Excel", log);
            Assert.Throws<AdapterException>(() => interop.Workbook.GetName(books.First()));
            Assert.Empty(interop.Application.GetWorkbooks());
            // After quitting, a new workbook can still be created, and it is then the only one
            // listed.
            Assert.Equal(new[] { interop.Application.CreateWorkbook() }, interop.Application.GetWorkbooks());
        }

        [Fact]
        public void RefusedRequestsFail()
        {
            // An empty path is refused by an argument check before Excel is asked.
            Assert.Equal("File path is null or empty", Assert.Throws<ArgumentException>(() => interop.Application.OpenWorkbook("")).Message);
            Assert.Throws<COMException>(() => interop.Application.OpenWorkbook(Guid.NewGuid() + ".xlsx"));
            // An id the manager cannot parse is refused as an argument error, not as a lookup
            // failure.
            Assert.Equal("Invalid object id", Assert.Throws<ArgumentException>(() => interop.Workbook.GetName("book-1")).Message);

            var book = interop.Application.CreateWorkbook();
            var sheet = interop.Workbook.GetActiveWorksheet(book);
            Assert.Throws<COMException>(() => interop.Workbook.GetWorksheetByName(book, "Sheet9"));
            // The test expects Excel to refuse deleting this sheet while the workbook holds only
            // it.
            Assert.Throws<COMException>(() => interop.Worksheet.Delete(sheet));
            interop.Worksheet.SetName(interop.Workbook.AddWorksheet(book), "Totals");
            // Excel compares sheet names without regard to case, so "totals" clashes with
            // "Totals".
            Assert.Throws<COMException>(() => interop.Worksheet.SetName(sheet, "totals"));

            // a workbook closed in Excel, not through the adapter
            objectManager.GetWorkbookObjectById(book).Close();
            Assert.StartsWith("Failed to get workbook", Assert.Throws<AdapterException>(() => interop.Workbook.GetName(book)).Message);
            // The same call now fails with a different message, so the first failure changed what
            // the manager holds for this id.
            Assert.StartsWith("Object not found", Assert.Throws<AdapterException>(() => interop.Workbook.GetName(book)).Message);
        }
    }
}
