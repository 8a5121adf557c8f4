/*
 * Base event payload; the name and target are plain strings in C#, while TypeGen emits imported
 * TypeScript types for them.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class EventPayload {
        [TsType("EventName", "./event-name")]
        public string EventName { get; set; }

        public string EventRegistrationId { get; set; }

        [TsType("EventTargetType", "./event-target-type")]
        public string EventTarget { get; set; }
    }
}
