/*
 * Base request payload with a range address and object ID as strings; several other request
 * payloads inherit both properties.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class CellRangePayload {
        /// <summary>
        /// Sample: "A1:G5" or "A2"
        /// </summary>
        public string Address { get; set; }
        public string ObjectId { get; set; }
    }
}
