/*
 * Log message payload kinds exported to TypeScript; Info and Warn take LogLevel's values 1 and 2.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [ExportTsEnum]
    [TsDefaultExport(false)]
    public enum LogMessagePayloadType
    {
        Info = LogLevel.Info,
        Warn = LogLevel.Warn,
        /// <summary>
        /// Fixed at 3, unlike LogLevel.Error, which is 0.
        /// </summary>
        Error = 3,
    }
}
