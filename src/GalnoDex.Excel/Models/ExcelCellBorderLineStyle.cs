/*
 * Border line styles for Excel cells, exported to TypeScript as a named (non-default) enum whose
 * members get string initializers.
 */
using System;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ExcelCellBorderLineStyle
    {
        /// <summary>
        /// This is 0, so an unset value reads as Continuous rather than None.
        /// </summary>
        Continuous,  // 0
        Dash,        // 1
        DashDot,     // 2
        DashDotDot,  // 3
        Dot,         // 4
        Double,      // 5
        SlantDashDot, // 6
        None              // 7
    }
}
