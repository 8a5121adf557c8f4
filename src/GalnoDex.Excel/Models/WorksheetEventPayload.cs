/*
 * Event payload adding both the workbook and worksheet object IDs to the base event fields.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class WorksheetEventPayload : EventPayload {
        public string WorkbookObjectId { get; set; }
        public string WorksheetObjectId { get; set; }
    }
}
