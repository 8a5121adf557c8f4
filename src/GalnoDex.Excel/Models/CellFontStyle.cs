using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellFontStyle {
        [TsOptional]
        public string Name { get; set; }

        [TsOptional]
        public bool? Italic { get; set; }

        [TsOptional]
        public bool? Bold { get; set; }

        /// <summary>
        /// Hex string with leading "#" - ex: "#FB8C00"
        /// </summary>
        [TsOptional]
        public string Color { get; set; }

        /// <summary>
        /// Only those integers 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, or 72 supported
        /// </summary>
        [TsOptional]
        public int? Size { get; set; }
    }
}
