using System;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    /// <summary>
    /// See the dedicated section in <see href="https://developers.google.com/analytics/devguides/collection/protocol/ga4/user-properties">Measurement Protocol user properties</see>.
    /// </summary>
    [Serializable]
    public class UserProperty
    {
        /// <summary>
        /// Lowercase name kept as is; the JSON key is "value".
        /// </summary>
        [JsonProperty("value")]
        public string value { get; set; } = null;
    }
}
