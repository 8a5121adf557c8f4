/*
 * Subscribes to a worksheet's Activate event. Each time it fires, the handler logs and sends the
 * client a payload naming the event and registration, with the ids of the worksheet and its
 * workbook. The returned delegate is the one added to Activate, so it is the reference to remove
 * later.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelWorksheetEvents
    {
        private Delegate RegisterWorksheetActivatedEvent(EventRegistration eventRegistration)
        {
            Worksheet worksheet = objectManager.GetWorksheetObjectById(eventRegistration.ObjectId.Value);

            DocEvents_ActivateEventHandler handler = () =>
            {
                // The workbook id comes from the sheet's Parent through AddObject when the event
                // fires, so the workbook need not be registered beforehand.
                WorksheetEventPayload eventPayload = new WorksheetEventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget),
                    WorkbookObjectId = objectManager.AddObject((Workbook)worksheet.Parent, ObjectMapItemType.Workbook).ToString(),
                    WorksheetObjectId = eventRegistration.ObjectId.ToString()
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            ((DocEvents_Event)worksheet).Activate += handler;

            return handler;
        }
    }
}
