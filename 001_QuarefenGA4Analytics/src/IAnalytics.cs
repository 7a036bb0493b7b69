/*
 * The host uses this contract to build events with CreateEvent, hand requests to TrackRequest, and
 * receive log lines through the two events.
 */
using System;
using System.Collections.Generic;

namespace Quarefen.GA4Analytics
{
    public interface IAnalytics
    {
        event EventHandler<(string, string)> LogWriteRelease;
        event EventHandler<(string, string)> LogWriteError;
        void TrackRequest(EventRequest er);
        Event CreateEvent(string name, Dictionary<string, object> parameters = null);
    }
}
