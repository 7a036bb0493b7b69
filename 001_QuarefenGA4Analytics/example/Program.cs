/*
 * Tracks one analytics event from the command line. The endpoint and storage folder come from
 * environment variables, and the event parameters come from the key=value arguments. It then
 * attaches two user properties and hands the request to the library. The library's release and
 * error logs signal when the send is done. The exit code is 0 when the send is logged or the
 * events file exists, and 1 on an error or after 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Quarefen.GA4Analytics.Example
{
    /// <summary>
    /// The library's start: tracks one event the way a caller does.
    /// Usage: [GA4_ENDPOINT=http://127.0.0.1:8787] [GA4_FOLDER=dir] example event_name [key=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Keeps the library's default endpoint when the variable is unset.
            EventRequest.Endpoint = Environment.GetEnvironmentVariable("GA4_ENDPOINT") ?? EventRequest.Endpoint;
            string folder = Environment.GetEnvironmentVariable("GA4_FOLDER") ?? Path.Combine(Path.GetTempPath(), "ga4-example");
            Directory.CreateDirectory(folder);

            string name = args.Length > 0 ? args[0] : "example_event";
            var analytics = new GA4AnalyticsImpl(folder);
            var logged = new ManualResetEventSlim();
            bool failed = false;
            analytics.LogWriteRelease += (_, log) =>
            {
                Console.WriteLine($"[{log.Item1}] {log.Item2}");
                // Only the send line ending with this event's name counts, so other release
                // messages do not end the wait.
                if (log.Item2.StartsWith("Sent event request") && log.Item2.EndsWith("events: " + name))
                {
                    logged.Set();
                }
            };
            // Any error log marks failure and wakes the wait, so the program exits 1 at once.
            analytics.LogWriteError += (_, log) =>
            {
                Console.WriteLine($"[{log.Item1}] error: {log.Item2}");
                failed = true;
                logged.Set();
            };

            var parameters = new Dictionary<string, object>();
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split('=', 2);
                // Splitting at the first '=' keeps later ones in the value: "n=5" gives 5L,
                // "q=a=b" gives "a=b", "flag" gives "". A repeated key keeps its last value.
                parameters[pair[0]] = pair.Length < 2 ? "" : long.TryParse(pair[1], out long number) ? number : pair[1];
            }
            Event evt = analytics.CreateEvent(name, parameters);
            EventRequest request = new EventRequest("G-EXAMPLE", "example-secret", null, "example-client.1", evt)
                .AddProperty("app_version", "1.0.0")
                .AddProperty("os", Environment.OSVersion.Platform.ToString());
            analytics.TrackRequest(request);

            string saved = Path.Combine(folder, "GA4Events.bin");
            // Checked right after tracking; when the file exists, the program returns without
            // waiting.
            if (File.Exists(saved))
            {
                Console.WriteLine($"No connection: the request waits in {saved} for the next start with a connection.");
                return 0;
            }
            if (!logged.Wait(TimeSpan.FromSeconds(30)))
            {
                Console.WriteLine("No send was logged within 30 seconds.");
                return 1;
            }
            return failed ? 1 : 0;
        }
    }
}
