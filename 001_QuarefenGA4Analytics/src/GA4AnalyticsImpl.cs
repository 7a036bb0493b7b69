/*
 * Builds GA4 events carrying engagement time and session data and delivers them over the
 * Measurement Protocol. Requests tracked while online go into a blocking queue that one background
 * task drains, posting each in turn. Requests tracked offline are appended to a JSON file. If the
 * app is online at startup, the constructor queues that file's contents and deletes it. A session
 * file holds the session id and the last time the app was seen active. Ticks from the optional
 * IApplicationActivation refresh that file and start a new id after 30 idle minutes. Logging
 * leaves the class only through its two events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Quarefen.GA4Analytics
{
    public class GA4AnalyticsImpl : IAnalytics
    {
        private const string TAG = "GA4Analytics";
        private const bool SEND_DEBUG = false;

        private const string StorageFileName = "GA4Events.bin";
        private const string SessionFileName = "SessionId.txt";
        /// <summary>
        /// 30 minutes is 1800 seconds. A session counts as expired only when more than that has
        /// passed since the stored timestamp.
        /// </summary>
        private static readonly double SESSION_TIMEOUT_SECS = TimeSpan.FromMinutes(30).TotalSeconds;

        /// <summary>
        /// Producers are TrackRequest and PostPersisted; the only consumer is the loop in
        /// StartSendTask.
        /// </summary>
        private readonly BlockingCollection<EventRequest> eventsQueue = new();
        /// <summary>
        /// Measures engagement time in milliseconds. It is restarted each time an event is created,
        /// so each event reports the time since the previous one.
        /// </summary>
        private readonly Stopwatch engagementSw = new();

        private string eventsPath = string.Empty;
        private string sessionPath = string.Empty;
        /// <summary>
        /// The cache is cleared whenever a tick reports the app inactive, so the next event rereads
        /// the id from the session file.
        /// </summary>
        private long? cachedSessionId;
        /// <summary>
        /// Starts false, so the first active tick counts as a change and starts the stopwatch.
        /// </summary>
        private bool wasActive;
        private readonly IApplicationActivation applicationActivation;

        public event EventHandler<(string, string)> LogWriteRelease;
        public event EventHandler<(string, string)> LogWriteError;

        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int connDescription, int reservedValue);

        /// <summary>
        /// Queries the Windows wininet connection state; TrackRequest calls it on every request to
        /// choose between posting and persisting.
        /// </summary>
        private static bool HasInternet => InternetGetConnectedState(out _, 0);

        private bool HasApplicationActivation => applicationActivation != null;

        public GA4AnalyticsImpl(string appDataFolder, IApplicationActivation appActivation = null)
        {
            applicationActivation = appActivation;
            InitStorage(appDataFolder);
            InitEngagementTimer();
            StartSendTask();
            
            // The send task is already running at this point, so replayed requests are posted as
            // soon as they are queued. LoadEvents reads the whole file into a list before
            // DeletePersisted removes it.
            if (HasInternet)
            {
                PostPersisted();
                DeletePersisted();
            }

            // Without an activation source there are no ticks, so the session file stays as
            // InitStorage left it, and the id only changes when the cache or the file does.
            if (HasApplicationActivation)
            {
                InitSessionTimer();
                ResumeSession();
            }
        }

        private void InitSessionTimer()
        {
            if (HasApplicationActivation)
            {
                applicationActivation.TimerTick += SessionTick;
                applicationActivation.StartTimer();
            }
        }

        private void SessionTick(object sender, bool isActive)
        {
            // The stopwatch starts or stops and the background callback fires only when the state
            // changes, not on every tick.
            if (isActive != wasActive)
            {
                if (isActive)
                {
                    engagementSw.Start();
                }
                else
                {
                    engagementSw.Stop();
                    try
                    {
                        applicationActivation?.OnTrackGoBackground();
                    }
                    catch (Exception e)
                    {
                        WriteError(TAG, $"Exception in TrackGoBackground: {e}");
                    }
                }
            }

            wasActive = isActive;
            
            // Each active tick rewrites the session file with a fresh timestamp, so idle time is
            // counted from the last active tick.
            if (isActive)
            {
                ResumeSession();
            }
            else
            {
                engagementSw.Stop();
                // Dropping the cache makes the next GetSessionId reread the file. The next active
                // tick may have replaced the id there by then.
                cachedSessionId = null;
            }
        }

        private void WriteError(string tag, string message)
        {
            LogWriteError?.Invoke(this, (tag, message));
        }

        private void WriteRelease(string tag, string message)
        {
            LogWriteRelease?.Invoke(this, (tag, message));
        }

        /// <summary>
        /// Online requests are queued for the background sender; offline ones are appended to the
        /// events file until a later startup finds a connection.
        /// </summary>
        public void TrackRequest(EventRequest er)
        {
            if (HasInternet)
            {
                Post(er);
            }
            else
            {
                Persist(er);
            }
        }

        public Event CreateEvent(string name, Dictionary<string, object> parameters = null)
        {
            // AddParameter keeps the first value for each key and at most 25 entries. Caller
            // parameters with the same keys therefore override these four, and caller dictionaries
            // with 25 or more entries push them out.
            return new Event(name, parameters)
                .AddParameter("engagement_time_msec", GetEngagementTime())
                .AddParameter("session_id", GetSessionId())
                .AddParameter("engaged_session_event", 1)
                .AddParameter("session_engaged", "1");
        }

        private long GetEngagementTime()
        {
            // Restart zeroes the count and starts it again, so the value covers the time since the
            // last event or since construction.
            long elapsedMs = engagementSw.ElapsedMilliseconds;
            engagementSw.Restart();
            return elapsedMs;
        }

        private void InitStorage(string appDataFolder)
        {
            eventsPath = Path.Combine(appDataFolder, StorageFileName);
            sessionPath = Path.Combine(appDataFolder, SessionFileName);
            // A new file gets the current time both as its id and as its timestamp; an existing
            // file is left for ResumeSession to check.
            if (!File.Exists(sessionPath))
            {
                CreateSessionFile(CreateSessionId());
            }
        }

        private long GetSessionId()
        {
            // The id is read from the file once and reused until a tick reports the app inactive.
            return cachedSessionId ??= ReadSessionId();
        }

        private long ReadSessionId()
        {
            try
            {
                return long.Parse(File.ReadAllLines(sessionPath)[0]);
            }
            catch
            {
                // If the file is missing or unparsable, the current Unix time is used as the id
                // and cached like a read value.
                return UTCNowInSeconds;
            }
        }

        private bool IsSessionExpired(long utcThen)
        {
            // Example: a stored 1000 and a current 2801 differ by 1801, which is over 1800, so the
            // session is expired.
            return UTCNowInSeconds - utcThen > SESSION_TIMEOUT_SECS;
        }

        private void CreateSessionFile(long sessionId)
        {
            try
            {
                // The format is two lines: the session id, then the Unix seconds of this write.
                File.WriteAllText(sessionPath, $"{sessionId}\n{UTCNowInSeconds}");
            }
            catch (Exception e)
            {
                WriteRelease(TAG, "Could not write session file: " + e.Message);
                // After a failed write, the tick timer stops, so no more session ticks arrive to
                // rewrite the file.
                applicationActivation?.StopTimer();
            }
        }

        private static long CreateSessionId()
        {
            return UTCNowInSeconds;
        }

        private static long UTCNowInSeconds => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private void ResumeSession()
        {
            try
            {
                List<string> lines = File.ReadAllLines(sessionPath).ToList();

                // For example, stored lines "5000" and "6000" with a current time of 7801 give
                // 1801 idle seconds, so a new id of 7801 is written.
                if (IsSessionExpired(long.Parse(lines[1])))
                {
                    CreateSessionFile(CreateSessionId());
                }
                else
                {
                    // Otherwise the same id is written back with a new timestamp, which extends
                    // the session.
                    CreateSessionFile(long.Parse(lines[0]));
                }
            }
            catch (Exception e)
            {
                // A file with fewer than two lines or a non-numeric line lands here and is
                // replaced with a fresh session.
                WriteRelease(TAG, "Could not read session file: " + e.Message);
                WriteRelease(TAG, "Re-creating session file...");
                CreateSessionFile(CreateSessionId());
            }
        }

        private void InitEngagementTimer()
        {
            engagementSw.Start();
        }

        private void StartSendTask()
        {
            // Take blocks until a request arrives. The loop ends only on a null item or an
            // exception from Take, because Send catches its own errors.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        EventRequest er = eventsQueue.Take();
                        // A null element means that the BlockingCollection.CompleteAdding method was called.
                        if (er == null)
                            break;

                        // Requests are posted one at a time, in the order they were queued.
                        Send(er);
                    }
                }
                catch (Exception e)
                {
                    WriteError(TAG, "Could not process GA4 events queue: " + e.Message);
                }
            });
        }

        private void PostPersisted()
        {
            // Persisted requests are queued in file order, with their measurement ids and secrets
            // restored by LoadEvents.
            this.LoadEvents().ToList().ForEach(Post);
        }

        /// <summary>
        /// The file is deleted right after its requests are queued, not after they are sent.
        /// </summary>
        private void DeletePersisted()
        {
            try
            {
                File.Delete(eventsPath);
                WriteRelease(TAG, "Purged persisted GA4 events.");
            }
            catch (Exception e)
            {
                WriteError(TAG, "Could not purge persisted GA4 events: " + e.Message);
            }
        }

        private void Send(EventRequest er)
        {
            try
            {
                er.Send(this.WriteError, SEND_DEBUG);
                WriteRelease(TAG, CreateLogMessage(er));
            }
            catch (Exception e)
            {
                this.WriteError(TAG, "Could not send event: " + e.Message);
            }
        }

        private string CreateLogMessage(EventRequest er)
        {
            return $"Sent event request for client: {er.ClientId} and sessionId: {GetSessionId()} in Data Stream: {er.MeasurementId} with events: {string.Join(",", er.Events.Select(e => e.Name))}";
        }

        private void Persist(EventRequest er)
        {
            // Each call reads the whole file and writes it back with the new request appended, so
            // the cost grows with the number of stored requests.
            IEnumerable<EventRequest> events = this.LoadEvents().Append(er);
            try
            {
                // The wrapper keeps the measurement id and secret, which the request's own JSON
                // leaves out; a write failure is logged and that request is not stored.
                File.WriteAllText(this.eventsPath, JsonConvert.SerializeObject(events.Select(e => new SavedRequest { MeasurementId = e.MeasurementId, ApiSecret = e.ApiSecret, Request = e })));
            }
            catch (Exception e)
            {
                this.WriteError(TAG, $"Could not serialize events: " + e.Message);
            }
        }

        private IEnumerable<EventRequest> LoadEvents()
        {
            try
            {
                if (File.Exists(this.eventsPath))
                {
                    // A file that deserializes to null yields an empty sequence rather than an
                    // error.
                    IEnumerable<SavedRequest> saved = JsonConvert.DeserializeObject<IEnumerable<SavedRequest>>(File.ReadAllText(this.eventsPath)) ?? Array.Empty<SavedRequest>();
                    return saved.Select(s =>
                    {
                        // These two values are copied back onto each request so that Send can
                        // build its URL.
                        s.Request.MeasurementId = s.MeasurementId;
                        s.Request.ApiSecret = s.ApiSecret;
                        return s.Request;
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                this.WriteError(TAG, $"Could not load persisted events: " + e.Message);
            }
            // A missing file, or any read or parse error, yields an empty sequence.
            return Array.Empty<EventRequest>();
        }

        private void Post(EventRequest er)
        {
            eventsQueue.Add(er);
        }

        /// <summary>
        /// A request as the offline file keeps it: the URL's measurement id and secret beside the
        /// JSON body, which carries neither.
        /// </summary>
        private class SavedRequest
        {
            public string MeasurementId { get; set; }

            public string ApiSecret { get; set; }

            public EventRequest Request { get; set; }
        }
    }
}
