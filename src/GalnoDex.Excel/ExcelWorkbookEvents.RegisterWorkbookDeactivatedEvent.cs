/*
 * Subscribes to a workbook's WindowDeactivate event. On each firing, the handler logs the event
 * and sends the client a payload built from the captured registration.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;

namespace GalnoDex.Excel
{
    public partial class ExcelWorkbookEvents
    {
        private Delegate RegisterWorkbookDeactivatedEvent(EventRegistration eventRegistration)
        {
            dynamic workbook = objectManager.GetWorkbookObjectById(eventRegistration.ObjectId.Value);

            // The window argument is not used; only names and ids from the registration reach the
            // payload.
            WorkbookEvents_WindowDeactivateEventHandler handler = (window) =>
            {
                EventPayload eventPayload = new EventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget)
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            workbook.WindowDeactivate += handler;

            // The stored delegate must be this same instance for the later -= in DeregisterEvents
            // to find and remove it.
            return handler;
        }
    }
}
