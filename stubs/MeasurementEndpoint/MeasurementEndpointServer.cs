// Stands in for Google's Measurement Protocol endpoint: /mp/collect records bodies, /debug/mp/collect validates them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MeasurementEndpoint
{
    /// <summary>
    /// An HttpListener on a loopback prefix such as "http://127.0.0.1:8787/". Tests start it in
    /// process and read Received; the program runs it until stopped.
    /// </summary>
    public sealed class MeasurementEndpointServer : IDisposable
    {
        private const int MaxEvents = 25;
        private const int MaxParams = 25;
        private static readonly Regex EventName = new(@"^[A-Za-z][A-Za-z0-9_]{0,39}\z");

        private readonly HttpListener listener = new();
        private readonly TextWriter log;

        public MeasurementEndpointServer(string prefix, TextWriter log = null)
        {
            listener.Prefixes.Add(prefix);
            this.log = log;
        }

        /// <summary>
        /// Requests that arrived at /mp/collect, in order: the URL's query and the body.
        /// </summary>
        public ConcurrentQueue<(string Query, string Body)> Received { get; } = new();

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                Handle(ctx);
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            using HttpListenerResponse response = ctx.Response;
            string path = ctx.Request.Url.AbsolutePath;
            using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
            string body = reader.ReadToEnd();
            log?.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery}\n{body}");

            if (ctx.Request.HttpMethod != "POST" || (path != "/mp/collect" && path != "/debug/mp/collect"))
            {
                response.StatusCode = 404;
                return;
            }
            if (path == "/mp/collect")
            {
                Received.Enqueue((ctx.Request.Url.Query, body));
                response.StatusCode = 204;
                return;
            }

            byte[] answer = Encoding.UTF8.GetBytes(new JsonObject { ["validationMessages"] = Validate(body) }.ToJsonString());
            response.StatusCode = 200;
            response.ContentType = "application/json";
            response.OutputStream.Write(answer, 0, answer.Length);
        }

        /// <summary>
        /// The Measurement Protocol's limits: client_id required; event names start with a letter
        /// and hold only letters, digits and '_', 40 characters at most; at most 25 events and 25
        /// params per event.
        /// </summary>
        private static JsonArray Validate(string body)
        {
            // Only client_id, the event name pattern and the counts of events and params are
            // checked here; Google's validation server also checks more, such as reserved event
            // names and parameter names, so a body with no messages here may still get some there.
            var messages = new JsonArray();
            void Add(string field, string description, string code) =>
                messages.Add(new JsonObject { ["fieldPath"] = field, ["description"] = description, ["validationCode"] = code });

            JsonObject payload;
            try
            {
                payload = JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
                payload = null;
            }
            if (payload == null)
            {
                Add("", "The payload is not a JSON object.", "VALUE_INVALID");
                return messages;
            }

            if (string.IsNullOrWhiteSpace((payload["client_id"] as JsonValue)?.ToString()))
            {
                Add("client_id", "client_id is required.", "VALUE_REQUIRED");
            }
            IList<JsonNode> events = payload["events"] as JsonArray ?? new JsonArray();
            if (events.Count > MaxEvents)
            {
                Add("events", $"A request can have at most {MaxEvents} events; found {events.Count}.", "EXCEEDED_MAX_ENTITIES");
            }
            for (int i = 0; i < events.Count; i++)
            {
                string name = (events[i]?["name"] as JsonValue)?.ToString() ?? "";
                if (!EventName.IsMatch(name))
                {
                    Add($"events[{i}].name", $"Event name '{name}' must start with a letter, hold only letters, digits and '_', and be 40 characters at most.", "NAME_INVALID");
                }
                if (events[i]?["params"] is JsonObject parameters && parameters.Count > MaxParams)
                {
                    Add($"events[{i}].params", $"An event can have at most {MaxParams} params; found {parameters.Count}.", "EXCEEDED_MAX_ENTITIES");
                }
            }
            return messages;
        }
    }
}
