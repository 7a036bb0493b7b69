// Stand-in for OfficeSuite.TagManager's dispatcher interface: how the proxy reaches the host's UI thread.
using System;

namespace OfficeSuite.TagManager.MsTagManager
{
    /// <summary>
    /// Queues work onto the host's thread; the proxy sends its monitoring reports through it.
    /// </summary>
    public interface ITagManagerDispatcher
    {
        /// <summary>
        /// Queues <paramref name="action"/> to run on the host's thread and returns without waiting.
        /// </summary>
        void BeginInvoke(Action action);
    }
}
