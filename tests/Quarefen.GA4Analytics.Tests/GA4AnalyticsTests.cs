/*
 * Exercises GA4AnalyticsImpl and EventRequest against a local MeasurementEndpointServer, which the
 * class fixture starts once and whose URL it writes into the static EventRequest.Endpoint. The
 * tests build events with CreateEvent and hand them to TrackRequest. Because sending finishes in
 * the background, they then wait on log events or poll the server's Received list. The offline
 * test runs the example in a separate process with no network, then a fresh instance in this
 * process picks up the file it saved. The session tests raise TestActivation ticks by hand and
 * read SessionId.txt to see what the instance stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MeasurementEndpoint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Quarefen.GA4Analytics.Tests
{
    /// <summary>
    /// Starts the endpoint stand-in once and points EventRequest.Endpoint (static) at it.
    /// </summary>
    public sealed class EndpointFixture : IDisposable
    {
        public EndpointFixture()
        {
            // Each GA4AnalyticsImpl keeps a pool thread blocked in its send loop, and Send blocks
            // on async I/O; more ready threads spare the tests the pool's slow growth.
            ThreadPool.SetMinThreads(32, 32);
            Url = $"http://127.0.0.1:{FreePort()}";
            Server = new MeasurementEndpointServer(Url + "/");
            Server.Start();
            // Every test in the class posts to this server unless it overrides the static endpoint
            // and restores it, as the no-answer test does.
            EventRequest.Endpoint = Url;
        }

        public string Url { get; }

        public MeasurementEndpointServer Server { get; }

        public static int FreePort()
        {
            // Port 0 lets the OS choose any free loopback port; LocalEndpoint read after Start
            // gives the chosen number, and Stop releases it for the caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // xunit creates a class fixture once per class, so the server is stopped once, after
            // all its tests.
            Server.Stop();
        }
    }

    /// <summary>
    /// One class, so one xunit collection: its tests never run in parallel, which the static
    /// EventRequest.Endpoint needs.
    /// </summary>
    public class GA4AnalyticsTests : IClassFixture<EndpointFixture>
    {
        /// <summary>
        /// Read once when the class loads, so the session tests allow a 60-second window above it
        /// for the time that passes before their asserts.
        /// </summary>
        private static readonly long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        private readonly EndpointFixture endpoint;

        public GA4AnalyticsTests(EndpointFixture endpoint)
        {
            this.endpoint = endpoint;
        }

        [Fact]
        public void CreateEvent_PutsCallerParametersFirstThenSessionFields()
        {
            // Each instance gets its own temp folder, so saved events and SessionId.txt never
            // carry over between tests.
            var analytics = new GA4AnalyticsImpl(NewFolder());

            Event evt = analytics.CreateEvent("file_open", new Dictionary<string, object> { ["source"] = "menu", ["dropped"] = null });
            // The null-valued "dropped" is expected to vanish, and the session fields follow the
            // caller's key in this order.
            Assert.Equal(new[] { "source", "engagement_time_msec", "session_id", "engaged_session_event", "session_engaged" }, evt.Parameters.Keys);

            // 23 of the caller's leave room for only two session fields.
            Dictionary<string, object> many = Enumerable.Range(0, 23).ToDictionary(i => $"p{i}", i => (object)i);
            // With 23 caller keys the test expects a cap of 25, so only the first two session
            // fields fit: 23 + 2 = 25.
            Event full = analytics.CreateEvent("full", many);
            Assert.Equal(25, full.Parameters.Count);
            Assert.Equal(new[] { "engagement_time_msec", "session_id" }, full.Parameters.Keys.Skip(23));

            // A caller's session name is kept, not added twice.
            Event own = analytics.CreateEvent("own", new Dictionary<string, object> { ["session_id"] = 42L });
            Assert.Equal(42L, own.Parameters["session_id"]);
            // One caller key plus three added session fields gives 4, which shows session_id was
            // not added a second time.
            Assert.Equal(4, own.Parameters.Count);
        }

        [Fact]
        public void TrackRequest_Online_SendsTheJsonAndLogsTheSend()
        {
            var analytics = new GA4AnalyticsImpl(NewFolder());
            // Subscribing before TrackRequest makes sure the release log is not missed, and the
            // BlockingCollection lets the test wait for the background send.
            BlockingCollection<string> released = Logs(analytics, errors: false);
            string clientId = Guid.NewGuid().ToString();

            Event evt = analytics.CreateEvent("file_open", new Dictionary<string, object> { ["source"] = "menu" });
            // A fresh GUID client id lets the test pick its own request out of Received, which
            // collects requests from every test that shares the server.
            analytics.TrackRequest(new EventRequest("G-TEST", "secret", null, clientId, evt).AddProperty("plan", "free"));

            Assert.True(released.TryTake(out string log, 10000));
            Assert.StartsWith($"Sent event request for client: {clientId}", log);
            JObject body = JObject.Parse(endpoint.Server.Received.Single(r => r.Body.Contains(clientId)).Body);
            Assert.Equal("file_open", (string)body["events"][0]["name"]);
            Assert.Equal("menu", (string)body["events"][0]["params"]["source"]);
            Assert.Equal("free", (string)body["user_properties"]["plan"]["value"]);
        }

        [Fact]
        public void TrackRequest_EndpointNotAnswering_ReportsThroughLogWriteError()
        {
            var analytics = new GA4AnalyticsImpl(NewFolder());
            BlockingCollection<string> errors = Logs(analytics, errors: true);
            // A freshly probed port with nothing listening makes the send fail. The finally block
            // puts back the fixture URL because the endpoint is static and later tests depend on
            // it.
            EventRequest.Endpoint = $"http://127.0.0.1:{EndpointFixture.FreePort()}";
            try
            {
                analytics.TrackRequest(new EventRequest("G-TEST", "secret", null, "client", analytics.CreateEvent("file_open")));
                Assert.True(errors.TryTake(out string log, 10000));
                Assert.StartsWith("Could not send event:", log);
            }
            finally
            {
                EventRequest.Endpoint = endpoint.Url;
            }
        }

        [Fact]
        public void TrackRequest_Offline_SavesToFile_NextInstanceOnlineSendsAndDeletesIt()
        {
            string folder = NewFolder();
            string saved = Path.Combine(folder, "GA4Events.bin");
            // An eight-character random suffix makes the event name unique, so it can be found
            // both in the saved file and among the server's requests.
            string name = "offline_" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // The example, in a network namespace that has only loopback, takes the no-connection branch.
            var start = new ProcessStartInfo("unshare")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment = { ["GA4_FOLDER"] = folder },
            };
            // DOTNET_HOST_PATH names the running dotnet executable when the host sets it;
            // otherwise the one on PATH is used.
            string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            string example = Path.Combine(AppContext.BaseDirectory, "Quarefen.GA4Analytics.Example.dll");
            // unshare -n runs the child in a new network namespace. sh brings its loopback up and
            // then execs "$0", which is dotnet, with the example dll, the event name and "size=3"
            // as "$@". The fixture's server listens on the test's own loopback, which that
            // namespace cannot reach.
            foreach (string arg in new[] { "-n", "sh", "-c", "ip link set lo up; exec \"$0\" \"$@\"", dotnet, example, name, "size=3" })
            {
                start.ArgumentList.Add(arg);
            }
            using (Process offline = Process.Start(start))
            {
                // The combined output becomes the assertion message, so a non-zero exit code shows
                // what the example printed.
                string output = offline.StandardOutput.ReadToEnd() + offline.StandardError.ReadToEnd();
                offline.WaitForExit();
                Assert.True(offline.ExitCode == 0, output);
            }
            Assert.Contains(name, File.ReadAllText(saved));

            // The test keeps nothing but the construction: it expects GA4Events.bin to be gone by
            // the time the constructor returns, and the resend to arrive later, which the test
            // polls for.
            new GA4AnalyticsImpl(folder);

            Assert.False(File.Exists(saved));
            Assert.True(SpinWait.SpinUntil(() => endpoint.Server.Received.Any(r => r.Body.Contains(name)), 10000));
            (string query, string body) = endpoint.Server.Received.Single(r => r.Body.Contains(name));
            // The measurement id and secret must travel only in the query string; the next two
            // asserts check that the JSON body holds neither.
            Assert.Equal("?measurement_id=G-EXAMPLE&api_secret=example-secret", query);
            Assert.DoesNotContain("example-secret", body);
            Assert.DoesNotContain("G-EXAMPLE", body);
        }

        [Theory]
        [InlineData(1700, true)]
        [InlineData(1900, false)]
        public void Session_NewInstanceKeepsIdWithin1800Seconds_ReplacesItAfter(int secondsAgo, bool kept)
        {
            string folder = NewFolder();
            // First line is the session id, second the last-seen Unix time in seconds. At 1700
            // seconds ago, inside 1800, id 12345 is expected to survive; at 1900 it is expected to
            // be replaced.
            File.WriteAllText(Path.Combine(folder, "SessionId.txt"), $"12345\n{Now - secondsAgo}");

            var analytics = new GA4AnalyticsImpl(folder, new TestActivation());

            long sessionId = Convert.ToInt64(analytics.CreateEvent("e").Parameters["session_id"]);
            string[] lines = File.ReadAllLines(Path.Combine(folder, "SessionId.txt"));
            Assert.Equal(kept, sessionId == 12345);
            Assert.Equal(sessionId.ToString(), lines[0]);
            // Either way the file is expected to be rewritten with the current id and a fresh
            // time.
            Assert.InRange(long.Parse(lines[1]), Now, Now + 60);
        }

        [Fact]
        public void Session_InactiveTickCallsGoBackgroundOncePerSwitchAndStopsEngagementTime()
        {
            var activation = new TestActivation();
            var analytics = new GA4AnalyticsImpl(NewFolder(), activation);
            Assert.True(activation.Started);

            // The sequence contains repeated false ticks. The count of 2 asserted below expects a
            // background call only when activity switches, not on every inactive tick.
            activation.Tick(false);
            activation.Tick(true);
            analytics.CreateEvent("reset");
            activation.Tick(false);
            activation.Tick(false);
            Thread.Sleep(300);
            // The 300 ms sleep falls while the instance is inactive, so engagement time since the
            // reset event should stay between 0 and 150 instead of growing by 300. The cast
            // requires the value to be boxed as a long.
            long engaged = (long)analytics.CreateEvent("e").Parameters["engagement_time_msec"];
            activation.Tick(true);
            activation.Tick(false);

            Assert.Equal(2, activation.GoBackgroundCalls);
            Assert.InRange(engaged, 0, 150);
        }

        [Fact]
        public void Session_ActiveTickRewritesLastSeenTime()
        {
            string folder = NewFolder();
            string sessionFile = Path.Combine(folder, "SessionId.txt");
            var activation = new TestActivation();
            new GA4AnalyticsImpl(folder, activation);
            // The file is overwritten after construction with an old time, so the tick's rewrite
            // shows: the id stays 777 and the time becomes now.
            File.WriteAllText(sessionFile, $"777\n{Now - 600}");

            activation.Tick(true);

            string[] lines = File.ReadAllLines(sessionFile);
            Assert.Equal("777", lines[0]);
            Assert.InRange(long.Parse(lines[1]), Now, Now + 60);
        }

        [Fact]
        public void DebugSend_ValidPayloadPasses()
        {
            var analytics = new GA4AnalyticsImpl(NewFolder());
            var errors = new List<string>();
            var request = new EventRequest("G-TEST", "secret", null, "client", analytics.CreateEvent("file_open", new Dictionary<string, object> { ["source"] = "menu" }));

            // With debug: true the test expects validation messages to arrive through the
            // callback; a valid payload must yield none.
            request.AddProperty("plan", "free").Send((tag, message) => errors.Add(message), debug: true);

            Assert.Empty(errors);
        }

        [Fact]
        public void DebugSend_RejectedPayloadReportsEachMessageAndThrows()
        {
            var errors = new List<string>();
            // The empty ClientId and the name "1st-event" are expected to produce two separate
            // messages, one mentioning each.
            var request = new EventRequest("G-TEST", "secret", null, "client", new Event("1st-event")) { ClientId = "" };

            var thrown = Assert.Throws<Exception>(() => request.Send((tag, message) => errors.Add(message), debug: true));

            Assert.Equal("Invalid GA4 event request!", thrown.Message);
            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.StartsWith("Error in GA4 request: ", e));
            Assert.Contains(errors, e => e.Contains("client_id"));
            Assert.Contains(errors, e => e.Contains("1st-event"));
        }

        [Fact]
        public void AddProperty_SkipsBlanks_FirstValueWins_NoUserPropertiesWhenNoneSet()
        {
            var request = new EventRequest("G-TEST", "secret", null, "client", new Event("e"))
                .AddProperty("plan", " ")
                .AddProperty("plan", "free")
                .AddProperty("plan", "pro");
            // The blank " " is skipped, "free" is kept and the later "pro" is ignored, so only
            // plan = free is serialized.
            Assert.Equal("{\"plan\":{\"value\":\"free\"}}", JObject.Parse(JsonConvert.SerializeObject(request))["user_properties"].ToString(Formatting.None));

            var none = new EventRequest("G-TEST", "secret", null, "client", new Event("e")).AddProperty("plan", "");
            // When every value was blank, user_properties is expected to be missing from the JSON
            // entirely.
            Assert.Null(JObject.Parse(JsonConvert.SerializeObject(none))["user_properties"]);
        }

        private static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("ga4-test-").FullName;
        }

        private static BlockingCollection<string> Logs(GA4AnalyticsImpl analytics, bool errors)
        {
            var logs = new BlockingCollection<string>();
            if (errors)
            {
                // Only the second tuple item, the message text the tests match on, is queued.
                analytics.LogWriteError += (_, log) => logs.Add(log.Item2);
            }
            else
            {
                analytics.LogWriteRelease += (_, log) => logs.Add(log.Item2);
            }
            return logs;
        }

        /// <summary>
        /// The caller's activation hook; the test raises the ticks.
        /// </summary>
        private sealed class TestActivation : IApplicationActivation
        {
            /// <summary>
            /// Tick raises TimerTick synchronously, so the handlers of the instance under test have
            /// finished by the time Tick returns.
            /// </summary>
            public event EventHandler TrackGoBackground;

            public event EventHandler<bool> TimerTick;

            public int GoBackgroundCalls { get; private set; }

            public bool Started { get; private set; }

            public void OnTrackGoBackground()
            {
                // Counts each call made by the instance under test before raising the event.
                GoBackgroundCalls++;
                TrackGoBackground?.Invoke(this, EventArgs.Empty);
            }

            public void StartTimer()
            {
                // Only records the call, so a test can check that the constructor started the
                // timer.
                Started = true;
            }

            public void StopTimer()
            {
                Started = false;
            }

            public void Tick(bool isActive)
            {
                TimerTick?.Invoke(this, isActive);
            }
        }
    }
}
