using System;

namespace GalnoDex.Excel.Models {
    /// <summary>
    /// Pairs a mapped object with its type tag; nothing here checks that the two agree.
    /// </summary>
    public class ObjectMapItem {
        public object Object { get; set; }
        public ObjectMapItemType Type { get; set; }
    }

    /// <summary>
    /// The handler is typed as Delegate, so handlers of any signature fit.
    /// </summary>
    public class RegisteredEvent {
        /// <summary>
        /// Excel Event Handler
        /// </summary>
        public Delegate EventHandler { get; set; }
        /// <summary>
        /// Event object to pass back to the API client in event callback
        /// </summary>
        public EventRegistration EventRegistration { get; set; }
    }
}
