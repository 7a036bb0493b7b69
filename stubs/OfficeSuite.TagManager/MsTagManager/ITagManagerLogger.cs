// Stand-in for OfficeSuite.TagManager's logger interface: where the download and the proxy write their log lines.
namespace OfficeSuite.TagManager.MsTagManager
{
    /// <summary>
    /// Receives the tag manager's log lines.
    /// </summary>
    public interface ITagManagerLogger
    {
        /// <summary>
        /// Writes an informational line.
        /// </summary>
        void Log(string message);

        /// <summary>
        /// Writes an error line.
        /// </summary>
        void LogError(string message);
    }
}
