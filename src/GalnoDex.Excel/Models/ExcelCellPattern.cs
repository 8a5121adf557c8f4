/*
 * Fill patterns for Excel cells, numbered from 1 in alphabetical order and exported to TypeScript
 * with string initializers.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ExcelCellPattern
    {
        /// <summary>
        /// Numbering starts at 1, so default(ExcelCellPattern) is 0 and matches no named member.
        /// </summary>
        Automatic = 1,
        Checker = 2,
        CrissCross = 3,
        Down = 4,
        Gray16 = 5,
        Gray25 = 6,
        Gray50 = 7,
        Gray75 = 8,
        Gray8 = 9,
        Grid = 10,
        Horizontal = 11,
        LightDown = 12,
        LightHorizontal = 13,
        LightUp = 14,
        LightVertical = 15,
        LinearGradient = 16,
        None = 17,
        RectangularGradient = 18,
        SemiGray75 = 19,
        Solid = 20,
        Up = 21,
        Vertical = 22,
    }
}
