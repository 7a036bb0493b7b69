/*
 * Models one Measurement Protocol request and posts it. The JSON body carries the client id, user
 * id, events, ads flag and user properties. The measurement id and secret go only into the query
 * string. Send blocks until the reply arrives and raises an exception when the status is neither
 * 200 nor 204. In debug mode it also raises one when the server returns validation messages, after
 * passing each message to the caller's callback. AddProperty fills user properties fluently and
 * keeps only the first value for each name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    [Serializable]
    public class EventRequest
    {
        private const bool WRITE_DEBUG_MSG = false;
        private static HttpClient httpClient;
        /// <summary>
        /// One client is created the first time it is used and is then shared by every request in
        /// the process.
        /// </summary>
        private static HttpClient HttpClient => httpClient ?? (httpClient = new HttpClient());

        /// <summary>
        /// Base address of the Measurement Protocol endpoint that Send posts to.
        /// </summary>
        public static string Endpoint { get; set; } = "https://www.google-analytics.com";

        public EventRequest() { }

        /// <summary>
        /// A blank or whitespace client id is rejected. The event passed in becomes the first entry
        /// of Events.
        /// </summary>
        public EventRequest(string measurementId, string apiSecret, string userId, string clientId, Event evt)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }
            MeasurementId = measurementId;
            ApiSecret = apiSecret;
            UserId = userId;
            ClientId = clientId;
            Events.Add(evt);
        }
        
        [JsonIgnore]
        public string MeasurementId { get; set; } = string.Empty;
        
        /// <summary>
        /// Not public, so Json.NET leaves it out of the JSON body; the offline file keeps it beside
        /// each saved request.
        /// </summary>
        internal string ApiSecret { get; set; } = string.Empty;
        
        [JsonProperty("client_id")]
        public string ClientId { get; set; } = string.Empty;
        
        /// <summary>
        /// The default empty string is still serialized as "user_id":""; the key is left out only
        /// when the value is null.
        /// </summary>
        [JsonProperty("user_id", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; } = string.Empty;
        
        [JsonProperty("events")]
        public List<Event> Events { get; set; } = new List<Event>();
        
        [JsonProperty("non_personalized_ads")]
        public bool NonPersonalizedAds { get; set; }
        
        /// <summary>
        /// This stays null until AddProperty adds a value, so a request without properties sends no
        /// user_properties key.
        /// </summary>
        [JsonProperty("user_properties", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, UserProperty> UserProperties { get; set; }
        
        public void Send(Action<string, string> writeErrorAction, bool debug = false)
        {
            string endPoint = debug ? "/debug/mp/collect" : "/mp/collect";
            // For example, with debug off the URL is Endpoint +
            // "/mp/collect?measurement_id=…&api_secret=…", and the values are inserted unencoded.
            string sendUrl = $"{Endpoint}{endPoint}?measurement_id={MeasurementId}&api_secret={ApiSecret}";
            string payload = JsonConvert.SerializeObject(this);
            
            HttpRequestMessage request = new(HttpMethod.Post, sendUrl)
            {
                Content = new StringContent(payload, Encoding.UTF8, "application/json")
            };
            
            using HttpResponseMessage response = HttpClient.SendAsync(request).GetAwaiter().GetResult();
            
            // Both 200 and 204 count as success; any other status raises an exception, which the
            // caller must catch.
            if (response.StatusCode != System.Net.HttpStatusCode.OK && 
                response.StatusCode != System.Net.HttpStatusCode.NoContent)
            {
                throw new Exception($"Server error (HTTP {response.StatusCode}).");
            }

            if (debug)
            {
                using StreamReader sr = new(response.Content.ReadAsStreamAsync().GetAwaiter().GetResult(), Encoding.UTF8);
                
                DebugResponse debugInfo = JsonConvert.DeserializeObject<DebugResponse>(sr.ReadToEnd());
                // The reply is parsed only in debug mode. Each message goes to the callback before
                // the exception is thrown, so the details reach the log first.
                if (debugInfo?.ValidationMessages?.Count > 0)
                {
                    debugInfo.ValidationMessages.ForEach(vm => writeErrorAction("GA4", "Error in GA4 request: " + vm.Description));
                    throw new Exception("Invalid GA4 event request!");
                }
            }
        }
        
        public EventRequest AddProperty(string name, string val)
        {
            if (!string.IsNullOrWhiteSpace(val))
            {
                // The dictionary is created lazily, so a request whose values are all blank
                // serializes without user properties.
                UserProperties ??= new Dictionary<string, UserProperty>();
                
                string key = name.ToString();
                // When a name is repeated, the first value added wins and later ones are dropped
                // without notice.
                if (!UserProperties.ContainsKey(key))
                {
                    UserProperties.Add(key, new UserProperty { value = val });
                }
            }
            return this;
        }

        private string CreateLogMessage()
        {
            return $"Prepared event request with payload:\n{JsonConvert.SerializeObject(this, Formatting.Indented)}";
        }
    }
}
