/*
 * Event kinds a registration can name; payloads carry the member name as a string, so renaming
 * changes what clients receive.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum EventName
    {
        Activate,
        ActivateWorksheet,
        AddWorksheet,
        Change,
        Close,
        Deactivate,
        DeleteWorksheet,
    }
}
