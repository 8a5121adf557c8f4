/*
 * Request payload adding a CellFormatting to the inherited range address and object ID.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SetCellFormattingPayload : CellRangePayload {
        public CellFormatting Formatting { get; set; }
    }
}
