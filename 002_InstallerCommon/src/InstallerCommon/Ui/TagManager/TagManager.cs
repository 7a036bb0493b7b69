/*
 * Downloads a tag manager container's files into the temp folder and wraps them in a
 * TagManagerProxy that answers string lookups for an A/B test group and GA4 settings. Init must
 * run first. Until it succeeds the proxy stays null, and each lookup returns an empty string or
 * the caller's default. The four temp paths are stored in fields before the download starts, and
 * Dispose deletes whichever of them exist.
 */
using InstallerCommon.Ui.Utils;
using OfficeSuite.TagManager.MsTagManager;
using OfficeSuite.TagManager.MsTagManager.Fetch;
using OfficeSuite.TagManager.MsTagManager.Types;
using OfficeSuite.TagManager.GoogleAnalytics;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xeam.VisualInstaller.Utilities;

using TmTagManagerDispatcher = OfficeSuite.TagManager.MsTagManager.ITagManagerDispatcher;
using TmTagManagerLogger = OfficeSuite.TagManager.MsTagManager.ITagManagerLogger;
using TmTagManagerMonitoring = OfficeSuite.TagManager.MsTagManager.ITagManagerMonitoring;

namespace InstallerCommon.Ui.TagManager
{
    public class TagManager : IDisposable
    {
        TagManagerProxy tagManager;
        private string jsonFile;
        private string jsFile;
        private string metadataFile;
        private string lockFile;
        private bool disposed;
        Logger logger;

        /// <summary>
        /// Any exception, cancellation through ct included, is caught and logged, so a failed Init
        /// leaves a usable instance that returns defaults.
        /// </summary>
        public async Task Init(string containerId, string appId, string startDate, int permile, string referrer, Logger logger, CancellationToken ct, string buildNumber)
        {
            try
            {
                (jsonFile, lockFile) = await DownloadTagManagerFile(containerId, logger, ct);
                // The proxy is pointed at the JSON and lock file paths that the download reported.
                var config = new ProxyConfig(jsonFile, lockFile);

                var setup = new SetupVariables(appId, buildNumber, permile);
                setup.AddStartDate(startDate)
                     .AddReferrer(referrer);

                // This reads the WPF application's dispatcher, so if Application.Current is null
                // the resulting exception ends up in the catch below.
                var dispatcher = new TagManagerDispatcher(System.Windows.Application.Current.Dispatcher);
                // This is assigned only after the download succeeded. After a failed Init the
                // field stays null, which is why EvaluateGA4ConfigOrDefault logs through a
                // null-conditional call.
                this.logger = logger;

                TagManagerLogger tmLogger = CreateTagManagerLogger(logger);
                var monitoring = new TagManagerMonitoring(logger);

                tagManager = new TagManagerProxy(config, dispatcher, setup, monitoring, tmLogger);
            }
            catch (Exception e)
            {
                // Here logger is the parameter, which is set even when the field was never
                // assigned.
                logger.Log($"Failed to download tag manager file: {e}", LogType.Error);
            }
        }

        public string EvaluateABTetsGroup()
        {
            // This returns string.Empty both when Init failed and when the container has no
            // abTestGroup value, so callers cannot tell the two apart.
            if (tagManager != null && tagManager.TryGetString("abTestGroup", out string abTestGroup))
            {
                return abTestGroup;
            }
            else
            {
                return string.Empty;
            }
        }

        public GoogleAnalyticsConfiguration EvaluateGA4ConfigOrDefault(GoogleAnalyticsConfiguration defaultConfig)
        {
            // Both keys must resolve. If the first lookup fails, the second is skipped and the
            // default is returned.
            if (tagManager != null && tagManager.TryGetString("ga4MeasurementID", out string measurementID) 
                && tagManager.TryGetString("ga4ApiSecret", out string apiSecret))
            {
                return new GoogleAnalyticsConfiguration(measurementID, apiSecret);
            }

            logger?.Log("Failed to evaluate Google Measurement Id. Use the default one.");
            return defaultConfig;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing; the files that Init's download was given are deleted, also
        /// when it failed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Files are deleted only on the disposing path, but disposed is set either way.
            if (disposing)
            {
                if (!String.IsNullOrWhiteSpace(jsonFile))
                {
                    DeleteFileSafely(jsonFile);
                }

                if (!String.IsNullOrWhiteSpace(jsFile))
                {
                    DeleteFileSafely(jsFile);
                }

                if (!String.IsNullOrWhiteSpace(metadataFile))
                {
                    DeleteFileSafely(metadataFile);
                }

                if (!String.IsNullOrWhiteSpace(lockFile))
                {
                    DeleteFileSafely(lockFile);
                }
            }
            disposed = true;
        }

        private async Task<(string, string)> DownloadTagManagerFile(string containerId, Logger logger, CancellationToken ct)
        {
            // Each file gets its own random name in the temp folder, so separate instances do not
            // share paths.
            string tempPath = Path.GetTempPath();
            var json = Path.Combine(tempPath, Path.GetRandomFileName());
            var js = Path.Combine(tempPath, Path.GetRandomFileName());
            var metadata = Path.Combine(tempPath, Path.GetRandomFileName());
            var lockFile = Path.Combine(tempPath, Path.GetRandomFileName());
            // Kept before the download, so Dispose removes what it wrote even when it fails.
            (jsonFile, jsFile, metadataFile, this.lockFile) = (json, js, metadata, lockFile);

            var config = new DownloaderConfiguration(InstallerConfiguration.TagManagerDomain, containerId, json, js, metadata, -1, lockFile);
            TagManagerLogger tmLogger = CreateTagManagerLogger(logger);
            await new TagManagerFileDownloader(config, tmLogger).Download(-1, ct);

            // These are the paths as the downloader configuration reports them, and Init hands
            // them to ProxyConfig.
            return (config.JsonFileName, config.LockFile);
        }

        private TagManagerLogger CreateTagManagerLogger(Logger xeamLogger)
        {
            return new TagManagerLogger(xeamLogger);
        }

        private void DeleteFileSafely(string file)
        {
            // Paths that were never written, such as after a failed download, are skipped rather
            // than treated as errors.
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // File should be deleted but it's not block since it will be removed at some point by temp folder cleanup
                }
            }
        }
    }
}
