/*
 * What a registration is attached to; clients receive the member name.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum EventTargetType
    {
        Workbook,
        Worksheet,
        CellRange,
    }
}
