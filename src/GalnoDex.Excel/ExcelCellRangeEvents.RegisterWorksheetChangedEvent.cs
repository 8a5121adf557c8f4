/*
 * Subscribes to a worksheet's Change event and sends the changed cells to the client, keeping only
 * those inside CellRangeAddress when one is given. The handler closes over the worksheet, the
 * watched range and the registration. The delegate it returns is the one added to Change, so
 * removing the handler later needs that same reference.
 */
using System;

using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
namespace GalnoDex.Excel
{
    public partial class ExcelCellRangeEvents
    {
        /// <summary>
        /// The worksheet's Change, limited to CellRangeAddress when that is given
        /// </summary>
        private Delegate RegisterWorksheetChangedEvent(EventRegistration eventRegistration)
        {
            Worksheet worksheet = objectManager.GetWorksheetObjectById(eventRegistration.ObjectId.Value);

            Range cellRange = string.IsNullOrEmpty(eventRegistration.CellRangeAddress) ? null : worksheet.Range[eventRegistration.CellRangeAddress];

            DocEvents_ChangeEventHandler handler = (target) =>
            {
                // Intersect keeps only the overlap: a paste into C2:D5 on a sheet watched as A1:C3
                // reports C2:C3, and with no overlap it gives null.
                Range changedRange = cellRange == null ? target : worksheet.Application.Intersect(target, cellRange);
                // So an edit wholly outside the watched range sends nothing.
                if (changedRange == null)
                {
                    return;
                }

                WorksheetChangedEventPayload eventPayload = new WorksheetChangedEventPayload()
                {
                    EventName = Enum.GetName(typeof(EventName), eventRegistration.EventName),
                    EventRegistrationId = eventRegistration.EventRegistrationId.ToString(),
                    EventTarget = Enum.GetName(typeof(EventTargetType), eventRegistration.EventTarget),
                    ChangedCells = Helper.GetCellsFromRangeObject(changedRange).ToArray()
                };

                events.LogEventFiredMessage(eventRegistration, () => JsonConvert.SerializeObject(eventPayload));
                interop.SendEventToClient(Helper.ConvertObjectToChannelPayload(eventPayload));
            };
            ((DocEvents_Event)worksheet).Change += handler;

            return handler;
        }
    }
}
