/*
 * Groups border styles for a cell range by position: each of the four edges, separate horizontal
 * and vertical line entries, and an All entry. Every one is optional and exported as an optional
 * TypeScript property.
 */
using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class CellBorder {
        [TsOptional]
        public CellBorderStyle All { get; set; }

        [TsOptional]
        public CellBorderStyle Bottom { get; set; }
        
        [TsOptional]
        public CellBorderStyle HorizontalLines { get; set; }

        [TsOptional]
        public CellBorderStyle Left { get; set; }

        [TsOptional]
        public CellBorderStyle Right { get; set; }

        [TsOptional]
        public CellBorderStyle Top { get; set; }
        
        [TsOptional]
        public CellBorderStyle VerticalLines { get; set; }
    }
}
