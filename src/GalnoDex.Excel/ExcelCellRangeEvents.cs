/*
 * Routes event subscriptions for a worksheet's cell ranges. Registration requires a target object
 * ID. A Change request goes to the worksheet-change registration, which returns the handler
 * delegate. Deregistration looks up the worksheet by the same ID and detaches that stored delegate
 * from the worksheet's Change event. Any other event name raises AdapterException on both paths.
 */
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
using System;
using System.Runtime.InteropServices;

namespace GalnoDex.Excel
{
    public partial class ExcelCellRangeEvents
    {
        private readonly ExcelEvents events;
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelCellRangeEvents(ExcelInterop interop, ObjectManager objectManager, ExcelEvents events)
        {
            this.interop = interop;
            this.objectManager = objectManager;
            this.events = events;
        }

        /// <summary>
        /// The returned delegate must be kept with the registration. DeregisterEvents unsubscribes
        /// using that stored handler.
        /// </summary>
        public Delegate RegisterEvents(EventRegistration eventRegistration)
        {
            if (eventRegistration.ObjectId == null)
            {
                throw new AdapterException("Event target object ID not provided");
            }

            if (eventRegistration.EventName == EventName.Change)
            {
                return RegisterWorksheetChangedEvent(eventRegistration);
            }
            else
            {
                throw new AdapterException($"Unsupported cell range event name: {eventRegistration.EventName}");
            }
        }

        public void DeregisterEvents(RegisteredEvent registeredEvent)
        {
            var eventRegistration = registeredEvent.EventRegistration;

            var targetWorksheet = objectManager.GetWorksheetObjectById(eventRegistration.ObjectId.Value);

            // The stored handler is cast back to Excel's change handler type so it matches the
            // delegate added at registration. Removing a delegate that does not match leaves the
            // original handler attached.
            if (eventRegistration.EventName == EventName.Change)
            {
                ((Microsoft.Office.Interop.Excel.DocEvents_Event)targetWorksheet).Change -= (Microsoft.Office.Interop.Excel.DocEvents_ChangeEventHandler)registeredEvent.EventHandler;
            }
            else
            {
                throw new AdapterException($"Unsupported cell range event name: {eventRegistration.EventName}");
            }
        }
    }
}
