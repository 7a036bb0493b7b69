/*
 * Holds the JSON reply from the debug endpoint; Send reads its validation messages after a debug
 * post.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    [Serializable]
    public class DebugResponse
    {
        [JsonProperty("validationMessages")]
        public List<ValidationMessage> ValidationMessages { get; set; }
    }
}
