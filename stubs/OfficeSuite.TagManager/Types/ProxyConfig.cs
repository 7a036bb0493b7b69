// Stand-in for OfficeSuite.TagManager's proxy configuration: where the downloaded container and its lock file lie.
namespace OfficeSuite.TagManager.MsTagManager.Types
{
    /// <summary>
    /// Names the container file the proxy reads and the lock file it holds while reading.
    /// </summary>
    public class ProxyConfig
    {
        /// <summary>
        /// Creates a configuration for the container at <paramref name="jsonFile"/>, guarded by <paramref name="lockFile"/>.
        /// </summary>
        public ProxyConfig(string jsonFile, string lockFile)
        {
            JsonFile = jsonFile;
            LockFile = lockFile;
        }

        /// <summary>
        /// Path of the downloaded container (JSON).
        /// </summary>
        public string JsonFile { get; }

        /// <summary>
        /// Path of the lock file shared with the downloader.
        /// </summary>
        public string LockFile { get; }
    }
}
