using System;
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models {
    [ExportTsInterface]
    [TsDefaultExport(false)]
    public class EventRegistration {
        /// <summary>
        /// Limit this event subscription to a specific range of cells (user-selected). Optional.
        /// </summary>
        /// <remarks>
        /// "B3:C5", "$G1", "57asd-fdf32", "sheet1-17,sheet1-18" <br/>
        /// with "EventTarget" of "Worksheet" - "A1:C5" - sets event subscription to a certain range of cells<br/>
        /// with "EventTarget" of "Worksheet" - "sheet1-17,sheet1-18" - sets event subscription to several cell ranges<br/>
        /// with "EventTarget" of "Cell" - "$G1" - sets event subscription to single cell<br/>
        /// with "EventTarget" of "Cell" - "57asd-fdf32" - sets event subscription to single cell, set by cell's unique ID
        /// </remarks>
        [TsOptional]
        public string CellRangeAddress { get; set; }

        public EventName EventName { get; set; }

        [TsIgnore]
        public Guid EventRegistrationId { get; set; }

        public EventTargetType EventTarget { get; set; }

        /// <summary>
        /// Docucment (be it Excel Workbook, Worksheet or Range)
        /// </summary>
        public Guid? ObjectId { get; set; }
    }
}
