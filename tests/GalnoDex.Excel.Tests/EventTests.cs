/*
 * Checks that ExcelEvents delivers events registered against workbooks, worksheets and cell
 * ranges, and that deregistered ones stop firing. Each test builds one ObjectManager shared by an
 * ExcelInterop and an ExcelEvents. It swaps the interop's client callbacks so that fired payloads
 * and log messages land in two lists instead of going to a client. A test registers through
 * Register, drives workbooks, sheets and cells through the interop, and reads the recorded
 * payloads' event names, registration ids, object ids and changed cells. After deregistration it
 * repeats the actions and expects nothing. Refused registrations and deregistration after a
 * workbook closes are covered too.
 */
using GalnoDex.Excel.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GalnoDex.Excel.Tests
{
    /// <summary>
    /// Event jobs through ExcelEvents and ExcelInterop, made as Program makes them
    /// </summary>
    public class EventTests
    {
        private readonly ExcelInterop interop;
        private readonly ExcelEvents events;
        /// <summary>
        /// Payloads are appended in firing order, and the assertions compare that order.
        /// </summary>
        private readonly List<JToken> fired = new List<JToken>();
        private readonly List<string> log = new List<string>();

        public EventTests()
        {
            // Sharing one ObjectManager lets the ids the interop returns be found when ExcelEvents
            // registers handlers for them.
            var objectManager = new ObjectManager();
            interop = new ExcelInterop(objectManager);
            events = new ExcelEvents(interop, objectManager);
            // Only the message text is kept; the type is dropped.
            interop.LogMessageToClient = (message, type) => log.Add(message);
            interop.SendEventToClient = fired.Add;
        }

        [Fact]
        public void WorkbookEventsFireUntilDeregistered()
        {
            var book = interop.Application.CreateWorkbook();
            // The order of these names is the order in which the actions below are expected to
            // fire them.
            var names = new[] { EventName.Deactivate, EventName.Activate, EventName.ActivateWorksheet, EventName.AddWorksheet, EventName.DeleteWorksheet };
            var registrations = names.Select(name => Register(EventTargetType.Workbook, name, book)).ToList();
            // Close is registered apart from the others so it can stay registered through the
            // first round of deregistration.
            var closeRegistration = Register(EventTargetType.Workbook, EventName.Close, book);

            // The test expects these steps to fire, in order: creating the other workbook fires
            // Deactivate, activating book fires Activate, adding a sheet fires ActivateWorksheet
            // then AddWorksheet, and deleting it fires DeleteWorksheet.
            var otherBook = interop.Application.CreateWorkbook();
            interop.Workbook.ActivateWorkbook(book);
            var sheet = interop.Workbook.AddWorksheet(book);
            interop.Worksheet.Delete(sheet);

            Assert.Equal(names.Select(name => name.ToString()), fired.Select(payload => (string)payload["eventName"]));
            Assert.Equal(registrations, fired.Select(payload => (string)payload["eventRegistrationId"]));
            // The last three payloads all refer to the sheet that was added and deleted.
            Assert.All(fired.Skip(2), payload => Assert.Equal(sheet, (string)payload["worksheetObjectId"]));
            // The new sheet is named Sheet2 because the new workbook held one sheet.
            Assert.Equal("Sheet2", (string)fired[4]["worksheetName"]);
            Assert.Contains($"Fired event Deactivate ({registrations[0]}) for workbook with id {book}", log);

            registrations.ForEach(events.DeregisterEvent);
            fired.Clear();
            interop.Workbook.ActivateWorkbook(otherBook);
            interop.Workbook.ActivateWorkbook(book);
            interop.Worksheet.Delete(interop.Workbook.AddWorksheet(book));
            Assert.Empty(fired);

            // Close is still registered, so closing book fires exactly one payload.
            interop.Workbook.CloseWorkbook(book);
            Assert.Equal("Close", (string)fired.Single()["eventName"]);

            // Registered and then deregistered before the close, so closing otherBook adds nothing
            // to fired.
            var otherCloseRegistration = Register(EventTargetType.Workbook, EventName.Close, otherBook);
            events.DeregisterEvent(otherCloseRegistration);
            interop.Workbook.CloseWorkbook(otherBook);
            Assert.Single(fired);

            // the closed workbook's handler can't be removed any more; the registration goes all the same
            events.DeregisterEvent(closeRegistration);
            Assert.StartsWith($"Unable to deregister event Close ({closeRegistration})", log.Last());
            Assert.Throws<AdapterException>(() => events.DeregisterEvent(closeRegistration));
        }

        [Fact]
        public void WorksheetEventsFireUntilDeregistered()
        {
            var book = interop.Application.CreateWorkbook();
            var sheet = interop.Workbook.GetActiveWorksheet(book);
            var otherSheet = interop.Workbook.AddWorksheet(book);
            // Sheet is not active after the sheet was added, so activating it fires Activate.
            // Activating the other sheet then fires Deactivate for it.
            var registrations = new[] { EventName.Activate, EventName.Deactivate, EventName.Change }
                .Select(name => Register(EventTargetType.Worksheet, name, sheet)).ToList();

            interop.Worksheet.ActivateWorksheet(sheet);
            interop.Worksheet.ActivateWorksheet(otherSheet);
            interop.CellRange.SetValues(sheet, "C3", new[] { new object[] { "changed" } });

            Assert.Equal(new[] { "Activate", "Deactivate", "Change" }, fired.Select(payload => (string)payload["eventName"]));
            // Only the Activate and Deactivate payloads are checked for ids; the Change payload is
            // checked by its cells.
            Assert.Equal(new[] { book, book }, fired.Take(2).Select(payload => (string)payload["workbookObjectId"]));
            Assert.Equal(new[] { sheet, sheet }, fired.Take(2).Select(payload => (string)payload["worksheetObjectId"]));
            // The Change payload lists the changed cells, each with its absolute address and new
            // value.
            Assert.Equal("$C$3", (string)fired[2]["changedCells"].Single()["address"]);
            Assert.Equal("changed", (string)fired[2]["changedCells"].Single()["value"]);

            registrations.ForEach(events.DeregisterEvent);
            fired.Clear();
            interop.Worksheet.ActivateWorksheet(sheet);
            interop.Worksheet.ActivateWorksheet(otherSheet);
            interop.CellRange.SetValues(sheet, "C3", new[] { new object[] { "again" } });
            Assert.Empty(fired);
        }

        [Fact]
        public void CellRangeChangeFiresForTheChangedCellsInItsRange()
        {
            var sheet = interop.Workbook.GetActiveWorksheet(interop.Application.CreateWorkbook());
            // The registration watches only B2:C3 on that sheet.
            var registration = Register(EventTargetType.CellRange, EventName.Change, sheet, "B2:C3");

            // A write that changes no cell of B2:C3 must fire nothing for this registration.
            interop.CellRange.SetValues(sheet, "A1", new[] { new object[] { 1, 2, 3 }, new object[] { 4 } });
            Assert.Empty(fired);

            interop.CellRange.ClearValues(sheet, "A1:D2");
            // Clearing A1:D2 touches eight cells, but only B2 and C2 lie inside B2:C3, so the one
            // payload lists just those two.
            Assert.Equal(new[] { "$B$2", "$C$2" }, fired.Single()["changedCells"].Select(cell => (string)cell["address"]));

            events.DeregisterEvent(registration);
            interop.CellRange.ClearValues(sheet, "B2");
            // The earlier payload is still the only one, so the deregistered range no longer
            // fires.
            Assert.Single(fired);
        }

        [Fact]
        public void UnknownIncompleteAndUnsupportedRegistrationsAreRefused()
        {
            var book = interop.Application.CreateWorkbook();
            var sheet = interop.Workbook.GetActiveWorksheet(book);

            Assert.StartsWith("No registered event found", Assert.Throws<AdapterException>(() => events.DeregisterEvent(Guid.NewGuid().ToString())).Message);
            // A worksheet registration without ObjectId is refused before any lookup.
            Assert.Equal("Event target object ID not provided", Assert.Throws<AdapterException>(() =>
                events.RegisterEvent(new EventRegistration { EventTarget = EventTargetType.Worksheet, EventName = EventName.Change })).Message);
            // Combinations the target does not support are refused: Change on a workbook, Close on
            // a worksheet and Activate on a cell range.
            Assert.Throws<AdapterException>(() => Register(EventTargetType.Workbook, EventName.Change, book));
            Assert.Throws<AdapterException>(() => Register(EventTargetType.Worksheet, EventName.Close, sheet));
            Assert.Throws<AdapterException>(() => Register(EventTargetType.CellRange, EventName.Activate, sheet));
        }

        /// <summary>
        /// Parses the interop's id string as a Guid for ObjectId, so it throws on ids that are not
        /// GUIDs. It returns the registration id that DeregisterEvent takes.
        /// </summary>
        private string Register(EventTargetType target, EventName name, string objectId, string cellRangeAddress = null)
        {
            return events.RegisterEvent(new EventRegistration
            {
                CellRangeAddress = cellRangeAddress,
                EventName = name,
                EventTarget = target,
                ObjectId = Guid.Parse(objectId)
            });
        }
    }
}
