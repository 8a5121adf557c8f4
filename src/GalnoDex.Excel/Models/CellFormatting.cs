using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellFormatting {
        [TsOptional]
        public CellAlignmentStyle Alignment { get; set; }

        [TsOptional]
        public CellBackgroundStyle Background { get; set; }

        [TsOptional]
        public CellBorder Border { get; set; }

        [TsOptional]
        public CellFontStyle Font { get; set; }

        /// <summary>
        /// Worksheet must be protected to have locked cells
        /// </summary>
        [TsOptional]
        public bool? Locked { get; set; }

        /// <summary>
        /// Don't apply any other styling to this object, except border.
        /// </summary>
        [TsOptional]
        public bool? MergeCells { get; set; }

        /// <summary>
        /// Double quotes, as in C#. ex: number format of "0%"
        /// </summary>
        [TsOptional]
        [TsType(TsType.String)]
        public object NumberFormat { get; set; }

        [TsOptional]
        public bool? ShrinkToFit { get; set; }
    }
}
