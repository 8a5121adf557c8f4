using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellBorderStyle {
        /// <summary>
        /// Hex string with leading "#" - ex: "#FB8C00"
        /// </summary>
        [TsOptional]
        public string Color { get; set; }

        /// <summary>
        /// Use an existing value from ExcelCellBorderLineStyle enum
        /// </summary>
        [TsOptional]
        public ExcelCellBorderLineStyle? LineStyle { get; set; }
    }
}
