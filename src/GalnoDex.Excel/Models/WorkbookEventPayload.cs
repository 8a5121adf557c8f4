/*
 * Event payload adding the workbook's object ID to the base event fields.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class WorkbookEventPayload : EventPayload {
        public string WorkbookObjectId { get; set; }
    }
}
