/*
 * Asks for one named property's value on an object, identified by its ID and map item type.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {

    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class ObjectPropertyValueRequest {
        public string ObjectId { get; set; }
        public ObjectMapItemType ObjectType { get; set; }
        public string PropertyName { get; set; }
    }
}
