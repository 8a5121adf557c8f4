/*
 * Request payload naming a worksheet to look up within the object given by ObjectId.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class GetWorksheetByNamePayload {
        public string ObjectId { get; set; }
        public string WorksheetName { get; set; }
    }
}
