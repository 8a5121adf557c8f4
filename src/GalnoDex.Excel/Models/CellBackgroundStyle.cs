using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellBackgroundStyle {
        /// <summary>
        /// Hex string with leading "#" - ex: "#FB8C00"
        /// </summary>
        [TsOptional]
        public string Color { get; set; }
        [TsOptional]
        public ExcelCellPattern? Pattern { get; set; }
    }
}
