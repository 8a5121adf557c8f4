/*
 * Vertical alignments for Excel cells, exported to TypeScript with string initializers; an unset
 * value is Bottom (0).
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ExcelCellVerticalAlignment
    {
        Bottom, // 0
        Center, // 1
        Distributed, // 2
        Justify, // 3
        Top // 4
    }
}
