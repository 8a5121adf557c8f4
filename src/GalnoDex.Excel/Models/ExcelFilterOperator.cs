/*
 * Filter operators for Excel, numbered from 1 and exported to TypeScript with string initializers,
 * so the value 0 names no operator.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ExcelFilterOperator
    {
        And = 1,
        Or = 2,
        Top10Items = 3,
        Bottom10Items = 4,
        Top10Percent = 5,
        Bottom10Percent = 6,
        FilterValues = 7,
    }
}
