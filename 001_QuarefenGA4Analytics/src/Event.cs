using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    /// <summary>
    /// One analytics event: a name plus at most MAX_EVENT_PARAMETERS parameters.
    /// </summary>
    [Serializable]
    public class Event
    {
        private const int MAX_EVENT_PARAMETERS = 25;

        public Event() {}

        public Event(string name)
        {
            Name = name;
        }

        /// <summary>
        /// A null parameter dictionary is treated as empty.
        /// </summary>
        public Event(string name, Dictionary<string, object> parameters = null) : this(name)
        {
            // Add custom parameters.
            (parameters ?? new Dictionary<string, object>()).ToList().ForEach(kvp => AddParameter(kvp.Key, kvp.Value));
        }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Parameters { get; private set; } = new Dictionary<string, object>();
        
        public Event AddParameter(string name, object value)
        {
            // Null values, a name already set and anything past the 25th parameter are dropped
            // silently, so parameters added later lose out to earlier ones.
            if (Parameters.Count < MAX_EVENT_PARAMETERS && value != null && !Parameters.ContainsKey(name))
            {
                Parameters.Add(name, value);
            }
            return this;
        }
    }
}
