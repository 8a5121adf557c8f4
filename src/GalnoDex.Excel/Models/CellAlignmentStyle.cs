/*
 * Optional horizontal and vertical cell alignment; both enums are nullable and exported as
 * optional TypeScript properties.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellAlignmentStyle {
        [TsOptional]
        public ExcelCellHorizontalAlignment? Horizontal { get; set; }

        [TsOptional]
        public ExcelCellVerticalAlignment? Vertical { get; set; }
    }
}
