using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xeam.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Gives the installer's web links: those the links server names for this application, version and language,
    /// or the built-in ones when the server does not answer usefully.
    /// Request/response shape: <c>GET {InstallerConfiguration.InstallerLinksUrl}?appId={appId}&amp;appVersion={version}&amp;lang={language}</c>
    /// answered with <c>{"accountDashboard": "https://..."}</c>.
    /// </summary>
    public class InstallerLinksService
    {
        /// <summary>
        /// The dashboard opened when the links server gives none.
        /// </summary>
        public const string DefaultAccountDashboard = "https://account.quarefen.example/dashboard";

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private readonly Logger logger;
        private readonly string appId;
        private readonly string appVersion;

        /// <summary>
        /// Creates the service for the application <paramref name="appId"/> at <paramref name="appVersion"/>.
        /// </summary>
        public InstallerLinksService(Logger logger, string appId, string appVersion)
        {
            this.logger = logger;
            this.appId = appId;
            this.appVersion = appVersion;
        }

        /// <summary>
        /// Asks the links server for the links in <paramref name="language"/>; each link it does not give as an
        /// absolute http(s) address is the default one. Never throws: failures are logged.
        /// </summary>
        public async Task<InstallerLinks> LoadOrDefaultUrls(string language)
        {
            string accountDashboard = null;
            string url = $"{InstallerConfiguration.InstallerLinksUrl}?appId={Uri.EscapeDataString(appId ?? string.Empty)}"
                + $"&appVersion={Uri.EscapeDataString(appVersion ?? string.Empty)}&lang={Uri.EscapeDataString(language ?? string.Empty)}";
            try
            {
                accountDashboard = ValidLink((string)JObject.Parse(await Client.GetStringAsync(url).ConfigureAwait(false))["accountDashboard"]);
                if (accountDashboard == null)
                {
                    logger?.Log($"Links server {url} named no usable account dashboard.", LogType.Warning);
                }
            }
            catch (Exception e)
            {
                logger?.Log($"Could not load installer links from {url}: {e.Message}", LogType.Warning);
            }

            if (accountDashboard == null)
            {
                logger?.Log("Using the default account dashboard link.");
                accountDashboard = DefaultAccountDashboard;
            }

            return new InstallerLinks(accountDashboard);
        }

        /// <summary>
        /// The link without a trailing slash when it is an absolute http(s) address, else null.
        /// </summary>
        private static string ValidLink(string link)
        {
            if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
            {
                return link.TrimEnd('/');
            }

            return null;
        }
    }
}
