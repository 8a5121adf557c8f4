/*
 * Horizontal alignments for Excel cells, exported to TypeScript as a named enum with
 * string-initialized members.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ExcelCellHorizontalAlignment
    {
        /// <summary>
        /// This is 0, so an unset value means Center.
        /// </summary>
        Center, // 0
        CenterAcrossSelection, // 1
        Distributed, // 2
        Fill, // 3
        General, // 4
        Justify, // 5
        Left, // 6
        Right, // 7
    }
}
