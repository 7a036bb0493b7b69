// Stand-in for OfficeSuite.TagManager's monitoring interface: reports of values the proxy could not evaluate.
namespace OfficeSuite.TagManager.MsTagManager
{
    /// <summary>
    /// Receives a report each time the proxy cannot give a value for a key.
    /// </summary>
    public interface ITagManagerMonitoring
    {
        /// <summary>
        /// Reports that <paramref name="key"/> could not be evaluated, and why.
        /// </summary>
        void ReportFailedEvaluation(string key, string reason);
    }
}
