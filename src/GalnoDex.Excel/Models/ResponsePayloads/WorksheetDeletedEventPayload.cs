using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class WorksheetDeletedEventPayload : EventPayload {
        public string WorkbookObjectId { get; set; }
        public string WorksheetName { get; set; }

        /// <summary>
        /// Once a worksheet is deleted, its unique ID can no longer be read at runtime
        /// </summary>
        public string WorksheetObjectId { get; set; }
    }
}
