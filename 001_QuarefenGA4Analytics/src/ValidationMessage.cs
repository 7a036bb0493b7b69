/*
 * One validation problem from the debug endpoint's JSON reply; Send passes only its Description to
 * the error callback.
 */
using System;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    [Serializable]
    public class ValidationMessage
    {
        [JsonProperty("fieldPath")]
        public string FieldPath { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("validationCode")]
        public string ValidationCode { get; set; }
    }
}
