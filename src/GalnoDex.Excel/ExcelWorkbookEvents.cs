/*
 * Routes workbook-level event requests by event name to one Register method per event, each of
 * which attaches a handler and returns it. DeregisterEvents looks the workbook up again and
 * detaches the stored delegate from the matching event. The six names accepted by RegisterEvents
 * are the same six handled in DeregisterEvents. Adding an event means adding it to both switches
 * with the same delegate type.
 */
using System;

using Microsoft.Office.Interop.Excel;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelWorkbookEvents
    {
        /// <summary>
        /// The parent dispatcher; the handler closures call it to log each fired event.
        /// </summary>
        private readonly ExcelEvents events;
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelWorkbookEvents(ExcelInterop interop, ObjectManager objectManager, ExcelEvents events)
        {
            this.interop = interop;
            this.objectManager = objectManager;
            this.events = events;
        }

        /// <summary>
        /// Each cast must name the same delegate type that the matching Register method created; a
        /// different type throws InvalidCastException, and -= would not remove a delegate of
        /// another type.
        /// </summary>
        public void DeregisterEvents(RegisteredEvent registeredEvent)
        {
            EventRegistration eventRegistration = registeredEvent.EventRegistration;
            // The workbook is fetched again by id; ObjectId.Value relies on the registration
            // having passed RegisterEvents' HasValue check.
            Workbook workbook = objectManager.GetWorkbookObjectById(eventRegistration.ObjectId.Value);

            switch (eventRegistration.EventName)
            {
                case EventName.Activate:
                    workbook.WindowActivate -= (WorkbookEvents_WindowActivateEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.ActivateWorksheet:
                    workbook.SheetActivate -= (WorkbookEvents_SheetActivateEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.AddWorksheet:
                    workbook.NewSheet -= (WorkbookEvents_NewSheetEventHandler)registeredEvent.EventHandler;
                    break;

                case EventName.Close:
                    workbook.BeforeClose -= (WorkbookEvents_BeforeCloseEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.Deactivate:
                    workbook.WindowDeactivate -= (WorkbookEvents_WindowDeactivateEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.DeleteWorksheet:
                    workbook.SheetBeforeDelete -= (WorkbookEvents_SheetBeforeDeleteEventHandler)registeredEvent.EventHandler;
                    break;
                // This AdapterException is caught by ExcelEvents.DeregisterEvent, which logs it
                // and still removes the registration.
                default:
                    throw new AdapterException($"Unsupported workbook event name: {eventRegistration.EventName}");
            }
        }

        public Delegate RegisterEvents(EventRegistration eventRegistration)
        {
            // This check guards every ObjectId.Value read in the Register methods and in
            // DeregisterEvents.
            if (!eventRegistration.ObjectId.HasValue)
            {
                throw new AdapterException("Event target object ID not provided");
            }

            switch (eventRegistration.EventName)
            {
                case EventName.Activate:
                    return RegisterWorkbookActivatedEvent(eventRegistration);
                case EventName.ActivateWorksheet:
                    return RegisterWorksheetActivatedEvent(eventRegistration);
                case EventName.AddWorksheet:
                    return RegisterWorksheetAddedEvent(eventRegistration);

                case EventName.Close:
                    return RegisterWorkbookClosedEvent(eventRegistration);
                case EventName.Deactivate:
                    return RegisterWorkbookDeactivatedEvent(eventRegistration);
                case EventName.DeleteWorksheet:
                    return RegisterWorksheetDeletedEvent(eventRegistration);
                // Throwing here keeps ExcelEvents.RegisterEvent from storing a registration for an
                // unsupported name.
                default:
                    throw new AdapterException($"Unsupported workbook event name: {eventRegistration.EventName}");
            }
        }
    }
}
