using System;
using Xeam.VisualInstaller.Utilities;

using TmTagManagerMonitoring = OfficeSuite.TagManager.MsTagManager.ITagManagerMonitoring;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Records the tag manager's failed evaluations in the installer's log.
    /// </summary>
    public class TagManagerMonitoring : TmTagManagerMonitoring
    {
        private readonly Logger logger;

        /// <summary>
        /// Creates the adapter for the installer's <paramref name="logger"/>.
        /// </summary>
        public TagManagerMonitoring(Logger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Logs, as a warning, that <paramref name="key"/> could not be evaluated and why.
        /// </summary>
        public void ReportFailedEvaluation(string key, string reason)
        {
            logger.Log($"TagManager: could not evaluate '{key}': {reason}", LogType.Warning);
        }
    }
}
