/*
 * Subscribes to a worksheet's whole Change event, with no range filter. Every edit on the sheet
 * logs the payload and then sends all cells of the changed target to the client.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelWorksheetEvents
    {
        private Delegate RegisterWorksheetChangedEvent(EventRegistration eventRegistration)
        {
            Worksheet worksheet = objectManager.GetWorksheetObjectById(eventRegistration.ObjectId.Value);

            DocEvents_ChangeEventHandler handler = (target) =>
            {
                // GetCellsFromRangeObject checks every workbook name for each cell, so a paste of
                // 100 cells into a book with 10 names makes 1,000 name lookups.
                WorksheetChangedEventPayload eventPayload = new WorksheetChangedEventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget),
                    ChangedCells = Helper.GetCellsFromRangeObject(target).ToArray()
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            ((DocEvents_Event)worksheet).Change += handler;

            return handler;
        }
    }
}
