using System;

namespace Quarefen.GA4Analytics
{
    /// <summary>
    /// Host hook that reports whether the app is active; drives the session and engagement timing.
    /// </summary>
    public interface IApplicationActivation
    {
        event EventHandler TrackGoBackground;
        /// <summary>
        /// Called by the library each time the app turns inactive.
        /// </summary>
        void OnTrackGoBackground();

        /// <summary>
        /// Used for tracking session changes.
        /// Event is raised on each second, argument tells us whether the app has an active state or not.
        /// </summary>
        event EventHandler<bool> TimerTick;

        /// <summary>
        /// Used for tracking session changes.
        /// </summary>
        void StartTimer();

        /// <summary>
        /// Used for tracking session changes.
        /// </summary>
        void StopTimer();
    }
}
