/*
 * A log message text paired with its type, exported as a TypeScript interface.
 */
using System;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class LogMessagePayload {
        public string Message { get; set; }
        public LogMessagePayloadType Type { get; set; }
    }
}
