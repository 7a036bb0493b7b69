using System;
using System.IO;
using System.Net;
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

        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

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
                accountDashboard = ValidLink((string)JObject.Parse(await GetStringAsync(url).ConfigureAwait(false))["accountDashboard"]);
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
        /// GETs <paramref name="url"/> and gives the body; a status other than 2xx throws a WebException, no answer
        /// within the request timeout a TimeoutException.
        /// </summary>
        private static async Task<string> GetStringAsync(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = "application/json";
            Task<WebResponse> responseTask = request.GetResponseAsync();
            if (await Task.WhenAny(responseTask, Task.Delay(RequestTimeout)).ConfigureAwait(false) != responseTask)
            {
                request.Abort();
                _ = responseTask.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                throw new TimeoutException($"No answer within {RequestTimeout.TotalSeconds} s.");
            }

            using (WebResponse response = await responseTask.ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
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
