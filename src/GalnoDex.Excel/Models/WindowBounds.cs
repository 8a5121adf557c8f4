/*
 * Holds a window's position and size as nullable doubles, each optional in the exported TypeScript
 * interface, so a field left out of a payload stays null.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class WindowBounds
    {
        [TsOptional]
        public double? Height { get; set; }

        [TsOptional]
        public double? Left { get; set; }

        [TsOptional]
        public double? Top { get; set; }

        [TsOptional]
        public double? Width { get; set; }
    }
}
