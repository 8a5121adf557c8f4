using GalnoDex.Excel.Models;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    internal class SaveWorkbookAsPayload {
        /// <summary>
        /// Use Excel Object's Path property. <br/>
        /// Do not use FileName property. <br/>
        /// Send null, empty string, or undefined to save with no prompt. <br/>
        /// Existing files will be overwritten with no prompt.
        /// </summary>
        public string FilePath { get; set; }
        public string ObjectId { get; set; }
    }
}
