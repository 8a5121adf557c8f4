/*
 * Request payload carrying a new worksheet name and the object ID it applies to.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SetWorksheetNamePayload {
        public string NewWorksheetName { get; set; }
        public string ObjectId { get; set; }
    }
}
