using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using InstallerCommon.Ui.Analytics;
using Microsoft.Win32;
using OfficeSuite.TagManager.GoogleAnalytics;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Starts the setup's analytics: asks the tag manager for this installation's A/B group and GA4 stream, hands
    /// the values the setup keeps to the bundle, and initializes <see cref="DalmeMex"/>, which then sends the
    /// events queued so far and every later one.
    /// </summary>
    public class GA4Initializer
    {
        /// <summary>
        /// Bundle variable that receives the A/B test group (empty when the tag manager gave none).
        /// </summary>
        public const string AbTestGroupVariable = "AB_TEST_GROUP";

        /// <summary>
        /// Bundle variable that receives the GA4 client id, so the installed product can report as the same client.
        /// </summary>
        public const string ClientIdVariable = "GA4_CLIENT_ID";

        /// <summary>
        /// Command-line argument naming where the setup was downloaded from, e.g. REFERRER=homepage.
        /// </summary>
        public const string ReferrerArgument = "REFERRER";

        /// <summary>
        /// Time the tag manager container may take to download; analytics start with the defaults after it.
        /// </summary>
        private static readonly TimeSpan TagManagerTimeout = TimeSpan.FromSeconds(15);

        private const string ClientIdValue = "GA4ClientId";
        private const string PermileValue = "Permile";

        private readonly string productName;
        private readonly string containerId;
        private readonly string appId;
        private readonly (string Version, string Build) version;
        private readonly Action<string, string> writeVariable;
        private readonly GoogleAnalyticsConfiguration defaultConfig;
        private readonly Logger logger;

        /// <summary>
        /// Creates the initializer. <paramref name="productName"/> names the registry key
        /// (<c>HKCU\Software\QuareFen\&lt;product&gt;</c>) that keeps the client id and permile between runs;
        /// <paramref name="containerId"/> is the tag manager container; <paramref name="version"/> is
        /// <see cref="AppVersion.Get"/>'s pair (the version is reported, the build is given to the tag manager);
        /// <paramref name="writeVariable"/> stores a bundle variable; <paramref name="defaultConfig"/> is the GA4
        /// stream used when the tag manager names none.
        /// </summary>
        public GA4Initializer(string productName, string containerId, string appId, (string Version, string Build) version,
            Action<string, string> writeVariable, GoogleAnalyticsConfiguration defaultConfig, Logger logger)
        {
            this.productName = productName;
            this.containerId = containerId;
            this.appId = appId;
            this.version = version;
            this.writeVariable = writeVariable;
            this.defaultConfig = defaultConfig ?? throw new ArgumentNullException(nameof(defaultConfig));
            this.logger = logger;
        }

        /// <summary>
        /// Reads or creates the client id and permile, takes the referrer from the command line, runs the tag
        /// manager (A/B group, GA4 stream or the default one), writes the A/B group and client id to the bundle,
        /// then calls <see cref="DalmeMex.Init"/>. Never throws: any failure is logged, and DalmeMex is initialized
        /// all the same (with the default stream), so queued events are never stranded.
        /// </summary>
        public async Task InitAsync()
        {
            string clientId = null;
            string referrer = string.Empty;
            string abTestGroup = string.Empty;
            GoogleAnalyticsConfiguration config = defaultConfig;
            try
            {
                clientId = GetOrCreateClientId();
                referrer = CommandLineParser.Find(ReferrerArgument) ?? string.Empty;
                int permile = GetOrCreatePermile();
                string startDate = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                using (var tagManager = new TagManager.TagManager())
                using (var timeout = new CancellationTokenSource(TagManagerTimeout))
                {
                    await tagManager.Init(containerId, appId, startDate, permile, referrer, logger, timeout.Token, version.Build);
                    abTestGroup = tagManager.EvaluateABTetsGroup() ?? string.Empty;
                    config = tagManager.EvaluateGA4ConfigOrDefault(defaultConfig) ?? defaultConfig;
                }

                writeVariable?.Invoke(AbTestGroupVariable, abTestGroup);
                writeVariable?.Invoke(ClientIdVariable, clientId);
                logger?.Log($"Analytics: A/B group '{abTestGroup}', permile {permile}, referrer '{referrer}', stream {config.MeasurementID}.");
            }
            catch (Exception e)
            {
                logger?.Log($"Analytics setup failed, starting with the defaults: {e}", LogType.Error);
            }

            try
            {
                var ga4Params = new GA4Params
                {
                    Referrer = referrer,
                    ClientId = clientId ?? NewClientId(),
                    AbTestGroup = abTestGroup,
                    GA4Config = config
                };
                DalmeMex.Init(ga4Params, appId, logger, version.Version);
            }
            catch (Exception e)
            {
                logger?.Log($"Analytics could not start: {e}", LogType.FatalError);
            }
        }

        private string ProductKey => @"Software\QuareFen\" + productName;

        /// <summary>
        /// The stored client id, or a new one that is stored for the next runs.
        /// </summary>
        private string GetOrCreateClientId()
        {
            if (RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, ProductKey, ClientIdValue, out string stored, RegistryView.Default, string.Empty)
                && !string.IsNullOrWhiteSpace(stored))
            {
                return stored.Trim();
            }

            string clientId = NewClientId();
            Store(ClientIdValue, clientId, RegistryValueKind.String);
            return clientId;
        }

        /// <summary>
        /// The installation's stored permile (0 to 999), or a new random one that is stored.
        /// </summary>
        private int GetOrCreatePermile()
        {
            if (RegistryReader.TryReadRegistry(RegistryHive.CurrentUser, ProductKey, PermileValue, out int stored)
                && stored >= 0 && stored < 1000)
            {
                return stored;
            }

            int permile = new Random().Next(0, 1000);
            Store(PermileValue, permile, RegistryValueKind.DWord);
            return permile;
        }

        /// <summary>
        /// A GA4 client id in the usual "random.seconds-since-1970" form, e.g. "1287345021.1718000000".
        /// </summary>
        private static string NewClientId()
        {
            uint random = (uint)(Guid.NewGuid().GetHashCode() & int.MaxValue);
            long seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", random, seconds);
        }

        /// <summary>
        /// Stores a value for the next runs; a registry that cannot be written only costs that (logged).
        /// </summary>
        private void Store(string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKey))
                {
                    key.SetValue(name, value, kind);
                }
            }
            catch (Exception e)
            {
                logger?.Log($"Could not store {name} in HKCU\\{ProductKey}: {e.Message}", LogType.Warning);
            }
        }
    }
}
