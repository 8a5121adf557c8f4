/*
 * Carries a SetWorkbookWindowBounds request, pairing the target object id with the new window
 * bounds, and is exported as a TypeScript interface.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SetWorkbookWindowBoundsPayload
    {
        public WindowBounds NewWindowBounds { get; set; }
        public string ObjectId { get; set; }
    }
}
