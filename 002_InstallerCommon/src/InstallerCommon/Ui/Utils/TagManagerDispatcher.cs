using System;
using System.Windows.Threading;

using TmTagManagerDispatcher = OfficeSuite.TagManager.MsTagManager.ITagManagerDispatcher;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Lets the tag manager queue work onto a WPF dispatcher (the setup window's thread).
    /// </summary>
    public class TagManagerDispatcher : TmTagManagerDispatcher
    {
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Creates the adapter for <paramref name="dispatcher"/>.
        /// </summary>
        public TagManagerDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// Queues <paramref name="action"/> on the dispatcher without waiting for it.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
