/*
 * Bundles the Excel-facing helpers for application, workbook, worksheet and cell range calls
 * behind one object. It builds each helper with this instance and the single ObjectManager it was
 * given, so all four share that manager's state. Two reassignable callbacks carry log messages and
 * fired events outward. CleanUpObjects hands cleanup straight to the shared manager.
 */
using GalnoDex.Excel.Models;
using Newtonsoft.Json.Linq;
using System;

namespace GalnoDex.Excel
{
    public class ExcelInterop
    {
        private readonly ObjectManager objectManager;

        public ExcelInterop(ObjectManager objectManager)
        {
            this.objectManager = objectManager;

            // The helpers are built in this order. While a helper's constructor runs, the
            // properties assigned after it are still null, so a constructor must not read its
            // later siblings through this instance.
            Application = new ExcelApplicationInterop(this, objectManager);
            Workbook = new ExcelWorkbookInterop(this, objectManager);
            Worksheet = new ExcelWorksheetInterop(this, objectManager);
            CellRange = new ExcelCellRangeInterop(this, objectManager);
        }

        public delegate void LogMessageToClientHandler(string message, LogMessagePayloadType type = LogMessagePayloadType.Info);

        public ExcelApplicationInterop Application { get; }

        public ExcelCellRangeInterop CellRange { get; }

        /// <summary>
        /// Logs to the trace until a client connects, then to the client
        /// </summary>
        public LogMessageToClientHandler LogMessageToClient { get; set; } = (message, type) =>
            Helper.LogToTrace(message, type == LogMessagePayloadType.Error ? LogLevel.Error : (LogLevel)type);

        /// <summary>
        /// Does nothing until a client connects, then sends fired events to it
        /// </summary>
        public Action<JToken> SendEventToClient { get; set; } = payload => { };

        public ExcelWorkbookInterop Workbook { get; }

        public ExcelWorksheetInterop Worksheet { get; }

        public void CleanUpObjects()
        {
            objectManager.CleanUpObjects();
        }
    }
}
