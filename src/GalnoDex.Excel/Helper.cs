using GalnoDex.Excel.Models;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GalnoDex.Excel
{
    public static class Helper
    {
        public static bool loggingEnabled = false;

        private static readonly JsonSerializer channelPayloadSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        /// <summary>
        /// Makes Excel visible and activates the workbook, so that its window becomes the active one
        /// </summary>
        public static void ActivateWorkbookWindow(Workbook workbook)
        {
            // The Application reference is kept in a local so the finally block can release it
            // even when Activate throws; the workbook belongs to the caller and is not released
            // here.
            var application = workbook.Application;
            try
            {
                application.Visible = true;
                ((_Workbook)workbook).Activate();
            }
            finally
            {
                CleanUpComObject(application);
            }
        }

        public static void CleanUpComObject(object comObject)
        {
            // Null and non-COM objects are skipped, so any value may be passed; after release the
            // object must not be used again.
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }

        /// <summary>
        /// Serializes with the camelCase property names of the TypeScript interfaces that TypeGen exports
        /// </summary>
        public static JToken ConvertObjectToChannelPayload(object payload)
        {
            return JToken.FromObject(payload, channelPayloadSerializer);
        }

        public static string GetAdapterVersion()
        {
            // AssemblyName fills unset parts with zero, so this gives four parts, e.g. 1.2.0.0.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// A Cell for each of the range's cells, row by row
        /// </summary>
        public static List<Cell> GetCellsFromRangeObject(Range range)
        {
            var cells = new List<Cell>();
            // Names is released once in finally, while each cell, Name and referred range is
            // released inside the loops.
            Names names = ((Workbook)range.Worksheet.Parent).Names;

            try
            {
                // Every cell is checked against every workbook name, so 100 cells and 20 names
                // make 2,000 RefersToRange lookups.
                foreach (Range cellRange in range)
                {
                    string cellName = null;
                    foreach (Name name in names)
                    {
                        try
                        {
                            var nameRange = name.RefersToRange;
                            // Equal addresses on different sheets would match, so the sheet names
                            // are compared as well.
                            if (nameRange.Address == cellRange.Address && nameRange.Worksheet.Name == cellRange.Worksheet.Name)
                            {
                                // When several names refer to the cell, the last one enumerated
                                // wins.
                                cellName = name.NameLocal;
                            }
                            CleanUpComObject(nameRange);
                        }
                        catch (COMException)
                        {
                            // the name refers to a constant, a formula or a deleted sheet, not to a range
                        }
                        CleanUpComObject(name);
                    }

                    // Value2 returns dates as their serial numbers, so a date cell gives its
                    // serial number as text; an empty cell gives a null Value.
                    cells.Add(new Cell
                    {
                        Address = cellRange.Address,
                        Formula = cellRange.Formula?.ToString(),
                        Name = cellName,
                        Value = cellRange.Value2?.ToString()
                    });
                    CleanUpComObject(cellRange);
                }
            }
            finally
            {
                CleanUpComObject(names);
            }

            return cells;
        }

        public static string GetEnumValueName(Type enumType, object value)
        {
            // Gives null when the value is not a defined member of the enum.
            return Enum.GetName(enumType, value);
        }

        /// <summary>
        /// Whether a topic's response may be logged; GetCells returns cell contents, which are not logged
        /// </summary>
        public static bool IsLoggableTopic(ChannelTopic topic)
        {
            return topic != ChannelTopic.GetCells;
        }

        public static void LogToTrace(string message, LogLevel logLevel)
        {
            // The message is already built before this call, so only the Func overload avoids that
            // cost when info logging is off.
            LogToTrace(() => message, logLevel);
        }

        /// <summary>
        /// Info is logged only when logging is enabled; warnings and errors always are, and the message is built only then
        /// </summary>
        public static void LogToTrace(Func<string> getMessage, LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                    Trace.TraceError(getMessage());
                    break;
                case LogLevel.Warn:
                    Trace.TraceWarning(getMessage());
                    break;
                // Every level other than Error and Warn comes here and is dropped unless
                // loggingEnabled is set.
                default:
                    if (loggingEnabled)
                    {
                        Trace.TraceInformation(getMessage());
                    }
                    break;
            }
        }
    }
}
