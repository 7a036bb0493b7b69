using System.Collections.Generic;

namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// Represents an Anlytics events to be delayed for whatever reason
    /// </summary>
    internal class PendingEvent
    {
        /// <summary>
        /// Constructs a new pending event object with its needed properties
        /// </summary>
        /// <param name="name">Event name</param>
        /// <param name="parameters">Parameters, if any</param>
        public PendingEvent(string name, Dictionary<string, object> parameters)
        {
            // The dictionary is kept by reference, so changes made by the caller before the flush
            // are what get sent.
            Name = name;
            Parameters = parameters;
        }

        /// <summary>
        /// Name of the event
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Parameters of the event, if any
        /// </summary>
        public Dictionary<string, object> Parameters { get; }
    }
}
