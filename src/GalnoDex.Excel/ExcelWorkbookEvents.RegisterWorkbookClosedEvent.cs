/*
 * Subscribes to a workbook's BeforeClose event. When it fires, the handler reports a payload with
 * the event name, registration id and target type to the log and the client.
 */
using System;

using Newtonsoft.Json;
using GalnoDex.Excel.Models;

namespace GalnoDex.Excel
{
    public partial class ExcelWorkbookEvents
    {
        private Delegate RegisterWorkbookClosedEvent(EventRegistration eventRegistration)
        {
            dynamic workbook = objectManager.GetWorkbookObjectById(eventRegistration.ObjectId.Value);

            // Cancel is never assigned, so the handler only observes the close and does not stop
            // it.
            Microsoft.Office.Interop.Excel.WorkbookEvents_BeforeCloseEventHandler handler = (ref bool Cancel) =>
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

            workbook.BeforeClose += handler;
            // Returned so the caller can store it and later remove this same instance from
            // BeforeClose.
            return handler;
        }
    }
}
