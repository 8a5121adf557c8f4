using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class FilterCellsPayload : CellRangePayload {
        /// <summary>
        /// Depending on the filter operator desired, optional; ignored for Top10Top, Top10Bottom
        /// and FilterDynamic.
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Each string is "AND" delimited to filter more than one field, like this:
        /// "price>50 AND name>'Konica Minolta 190Z'"
        /// </summary>
        [TsOptional]
        public string Criteria1 { get; set; }

        [TsOptional]
        public string Criteria2 { get; set; }

        /// <summary>
        /// Use this value to determine how criteria are interpreted or to filter on dynamic criteria.
        /// </summary>
        public ExcelFilterOperator FilterOperator { get; set; }

        /// <summary>
        /// Show or hide the filter drop-down arrow makring a given column.
        /// Optional, default = true.
        /// </summary>
        [TsOptional]
        public bool? VisibleDropDown { get; set; }
    }
}
