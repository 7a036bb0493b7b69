using System;
using System.Windows;
using System.Windows.Threading;
using Quarefen.GA4Analytics;

namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// Tells the GA4 library, once a second, whether the setup's window is the active one, so it can keep
    /// engagement time and sessions; the timer runs on the application's dispatcher (the window's thread)
    /// whichever thread creates or starts it.
    /// </summary>
    public class UIApplicationActivation : IApplicationActivation
    {
        private readonly DispatcherTimer timer;

        /// <summary>
        /// Creates the activation source on the current application's dispatcher, or on this thread's when there
        /// is no application.
        /// </summary>
        public UIApplicationActivation()
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timer.Tick += OnTick;
        }

        /// <summary>
        /// Raised by <see cref="OnTrackGoBackground"/> when the library sees the setup turn inactive.
        /// </summary>
        public event EventHandler TrackGoBackground;

        /// <summary>
        /// Raised each second while the timer runs, with whether the setup's window is active.
        /// </summary>
        public event EventHandler<bool> TimerTick;

        /// <summary>
        /// Raises <see cref="TrackGoBackground"/>.
        /// </summary>
        public void OnTrackGoBackground()
        {
            TrackGoBackground?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the one-second ticks.
        /// </summary>
        public void StartTimer()
        {
            timer.Start();
        }

        /// <summary>
        /// Stops the ticks.
        /// </summary>
        public void StopTimer()
        {
            timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            bool isActive = Application.Current?.MainWindow?.IsActive ?? false;
            TimerTick?.Invoke(this, isActive);
        }
    }
}
