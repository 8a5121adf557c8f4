/*
 * Same two string properties as the clear payload, likewise exported by TypeGen as a named
 * TypeScript interface.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [ExportTsInterface]
    [TsDefaultExport(false)]
    class GetCellsPayload
    {
        public string CellRange { get; set; }
        public string ObjectId { get; set; }
    }
}
