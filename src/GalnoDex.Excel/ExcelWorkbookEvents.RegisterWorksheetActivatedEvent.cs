/*
 * Subscribes to the SheetActivate event of one workbook and reports which sheet became active. On
 * each firing the handler gets object ids for the owning workbook and the activated sheet from the
 * object manager. It puts them into a worksheet payload, logs it and sends it to the client.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelWorkbookEvents
    {
        private Delegate RegisterWorksheetActivatedEvent(EventRegistration eventRegistration)
        {
            dynamic workbook = objectManager.GetWorkbookObjectById(eventRegistration.ObjectId.Value);

            WorkbookEvents_SheetActivateEventHandler handler = (worksheet) =>
            {
                // The workbook is read from the sheet's Parent at fire time rather than reused
                // from the registration.
                Workbook thisWorkbook = (Workbook)((Worksheet)worksheet).Parent;

                WorksheetEventPayload eventPayload = new WorksheetEventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget),
                    WorkbookObjectId = objectManager.AddObject(thisWorkbook, ObjectMapItemType.Workbook).ToString(),
                    WorksheetObjectId = objectManager.AddObject(worksheet, ObjectMapItemType.Worksheet).ToString()
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            workbook.SheetActivate += handler;

            return handler;
        }
    }
}
