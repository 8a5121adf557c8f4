using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SetCellsPayload : CellRangePayload {
        /// <summary>
        /// is indexed as [row][column]
        /// </summary>
        /// <remarks>
        /// can still be an array where each row has a different column length, eg: <br/>
        /// { { "a", "b", "c" },<br/>
        /// { 1 },<br/>
        /// { 999, "foo", new DateTime(2022, 08, 01) } }
        /// </remarks>
        [TsType("CellValue[][]", "../../excel/cell-range/excel-cell-range.types")]
        public object[][] ValuesMap { get; set; }
    }
}
