/*
 * Attaches and detaches handlers for Excel application-level events, of which only workbook
 * creation is handled. RegisterEvents returns the attached delegate, which must come back inside a
 * RegisteredEvent so DeregisterEvents removes that same instance; a different delegate would leave
 * the handler attached.
 */
using System;
using Microsoft.Office.Interop.Excel;
using GalnoDex.Excel.Models;

namespace GalnoDex.Excel
{
    public partial class ExcelApplicationEvents
    {
        private readonly ExcelEvents events;
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelApplicationEvents(ExcelInterop interop, ObjectManager objectManager, ExcelEvents events)
        {
            this.interop = interop;
            this.objectManager = objectManager;
            this.events = events;
        }

        public void DeregisterEvents(RegisteredEvent registeredEvent)
        {
            EventRegistration eventRegistration = registeredEvent.EventRegistration;
            // The cast below throws InvalidCastException if the stored delegate is not a
            // NewWorkbook handler.
            if (eventRegistration.EventName == EventName.CreateWorkbook)
            {
                ((AppEvents_Event)interop.MsExcelApp).NewWorkbook -= (AppEvents_NewWorkbookEventHandler)registeredEvent.EventHandler;
            }
            else
            {
                // Any other event name is rejected rather than ignored, matching RegisterEvents.
                throw new AdapterException($"Unsupported application event name: {eventRegistration.EventName}");
            }
        }

        public Delegate RegisterEvents(EventRegistration eventRegistration)
        {
            if (eventRegistration.EventName == EventName.CreateWorkbook)
            {
                return RegisterWorkbookCreatedEvent(eventRegistration);
            }
            else
            {
                throw new AdapterException($"Unsupported application event name: {eventRegistration.EventName}");
            }
        }
    }
}
