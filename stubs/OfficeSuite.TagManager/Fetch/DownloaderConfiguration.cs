// Stand-in for OfficeSuite.TagManager's downloader configuration: which container to fetch, from where, and where to put it.
namespace OfficeSuite.TagManager.MsTagManager.Fetch
{
    /// <summary>
    /// What <see cref="TagManagerFileDownloader"/> fetches and where it writes it.
    /// </summary>
    public class DownloaderConfiguration
    {
        /// <summary>
        /// Creates a download configuration.
        /// </summary>
        /// <param name="domain">Base address of the tag manager server, e.g. "https://tagmanager.example".</param>
        /// <param name="containerId">Id of the container to fetch.</param>
        /// <param name="json">Path the container JSON is written to.</param>
        /// <param name="js">Path for a container script; the stand-in's containers carry none, so it is not written.</param>
        /// <param name="metadata">Path for download metadata; the stand-in keeps none, so it is not written.</param>
        /// <param name="version">Container version to fetch; negative for the current one.</param>
        /// <param name="lockFile">Lock file held while the container is written.</param>
        public DownloaderConfiguration(string domain, string containerId, string json, string js, string metadata, int version, string lockFile)
        {
            Domain = domain;
            ContainerId = containerId;
            JsonFileName = json;
            Version = version;
            LockFile = lockFile;
        }

        /// <summary>
        /// Path the container JSON is written to.
        /// </summary>
        public string JsonFileName { get; }

        /// <summary>
        /// Lock file held while the container is written.
        /// </summary>
        public string LockFile { get; }

        internal string Domain { get; }

        internal string ContainerId { get; }

        internal int Version { get; }
    }
}
