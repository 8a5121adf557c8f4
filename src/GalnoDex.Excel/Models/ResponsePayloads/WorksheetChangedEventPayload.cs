/*
 * Event payload extending EventPayload with the array of cells that changed.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class WorksheetChangedEventPayload : EventPayload {
        public Cell[] ChangedCells { get; set; }
    }
}
