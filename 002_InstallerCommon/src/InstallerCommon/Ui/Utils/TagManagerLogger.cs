using System;
using Xeam.VisualInstaller.Utilities;

using TmTagManagerLogger = OfficeSuite.TagManager.MsTagManager.ITagManagerLogger;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Writes the tag manager's log lines to the installer's log.
    /// </summary>
    public class TagManagerLogger : TmTagManagerLogger
    {
        private readonly Logger logger;

        /// <summary>
        /// Creates the adapter for the installer's <paramref name="logger"/>.
        /// </summary>
        public TagManagerLogger(Logger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Writes an informational line.
        /// </summary>
        public void Log(string message)
        {
            logger.Log("TagManager: " + message);
        }

        /// <summary>
        /// Writes an error line.
        /// </summary>
        public void LogError(string message)
        {
            logger.Log("TagManager: " + message, LogType.Error);
        }
    }
}
