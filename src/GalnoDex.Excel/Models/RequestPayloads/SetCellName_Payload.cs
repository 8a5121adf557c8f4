/*
 * Request payload adding a Name string to the inherited range address and object ID.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SetCellNamePayload : CellRangePayload {
        public string Name { get; set; }
    }
}
