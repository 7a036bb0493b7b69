// Stand-in for OfficeSuite.TagManager's container file locking: the lock file held while the container is written or read.
using System;
using System.IO;
using System.Threading;

namespace OfficeSuite.TagManager.MsTagManager
{
    /// <summary>
    /// Holds a lock file open without sharing, so a writer and a reader of the container file never overlap.
    /// Dispose the returned stream to release the lock.
    /// </summary>
    internal static class ContainerFileLock
    {
        private const int RetryDelayMilliseconds = 50;

        /// <summary>
        /// Opens <paramref name="lockFile"/> exclusively, waiting while another holder has it, for at most
        /// <paramref name="timeout"/>.
        /// </summary>
        public static IDisposable Acquire(string lockFile, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                if (TryOpen(lockFile, deadline, out FileStream stream))
                {
                    return stream;
                }

                Thread.Sleep(RetryDelayMilliseconds);
            }
        }

        /// <summary>
        /// One attempt; a sharing failure before the deadline gives false, after it the IOException is thrown.
        /// </summary>
        private static bool TryOpen(string lockFile, DateTime deadline, out FileStream stream)
        {
            try
            {
                stream = new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException e) when (!(e is DirectoryNotFoundException) && DateTime.UtcNow < deadline)
            {
                stream = null;
                return false;
            }
        }
    }
}
