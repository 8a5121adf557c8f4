/*
 * Holds one cell's address, formula, name and value as strings; TypeGen exports it as a named
 * TypeScript interface.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class Cell {
        /// <summary>
        /// Samples: "A2", "R4C2"
        /// </summary>
        public string Address { get; set; }

        public string Formula { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
