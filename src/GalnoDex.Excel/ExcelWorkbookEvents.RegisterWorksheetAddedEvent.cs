/*
 * Subscribes to a workbook's NewSheet event. Each new sheet gets an object id from the object
 * manager, which is sent to the client along with the id of the workbook it was registered on.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelWorkbookEvents
    {
        private Delegate RegisterWorksheetAddedEvent(EventRegistration eventRegistration)
        {
            dynamic workbook = objectManager.GetWorkbookObjectById(eventRegistration.ObjectId.Value);

            // The new sheet arrives as object and is cast to Worksheet before it is added to the
            // object manager.
            WorkbookEvents_NewSheetEventHandler handler = (sheet) =>
            {
                WorksheetEventPayload eventPayload = new WorksheetEventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget),
                    WorkbookObjectId = eventRegistration.ObjectId.ToString(),
                    WorksheetObjectId = objectManager.AddObject((Worksheet)sheet, ObjectMapItemType.Worksheet).ToString()
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            workbook.NewSheet += handler;

            return handler;
        }
    }
}
