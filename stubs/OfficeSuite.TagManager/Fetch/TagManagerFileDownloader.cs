// Stand-in for OfficeSuite.TagManager's container downloader: fetches a container over HTTP into local files.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OfficeSuite.TagManager.MsTagManager.Fetch
{
    /// <summary>
    /// Downloads a tag manager container.
    /// URL scheme (the stand-in's own): <c>GET {domain}/containers/{containerId}.json</c>, with
    /// <c>?version={n}</c> appended when the configured version is not negative. The body of a 2xx answer is the
    /// container; it is written to <see cref="DownloaderConfiguration.JsonFileName"/> while
    /// the lock file is held. Any other answer throws, leaving the file unwritten. Only the JSON file is
    /// written: the stand-in's containers carry no script and it keeps no metadata, so no other file is left
    /// behind for the caller to delete.
    /// </summary>
    public class TagManagerFileDownloader
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private readonly DownloaderConfiguration config;
        private readonly ITagManagerLogger logger;

        /// <summary>
        /// Creates a downloader for <paramref name="config"/> that logs to <paramref name="logger"/>.
        /// </summary>
        public TagManagerFileDownloader(DownloaderConfiguration config, ITagManagerLogger logger)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.logger = logger;
        }

        /// <summary>
        /// Fetches the container and writes it to the configured files.
        /// </summary>
        /// <param name="timeoutMilliseconds">Time allowed for the request; negative for the default of 30 seconds.</param>
        /// <param name="ct">Cancels the download.</param>
        public async Task Download(int timeoutMilliseconds, CancellationToken ct)
        {
            string url = BuildUrl();
            logger?.Log($"Downloading tag manager container from {url}");

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                timeout.CancelAfter(timeoutMilliseconds >= 0 ? TimeSpan.FromMilliseconds(timeoutMilliseconds) : DefaultTimeout);

                string body;
                using (HttpResponseMessage response = await Client.GetAsync(url, timeout.Token).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        string message = $"Tag manager container request {url} answered {(int)response.StatusCode} {response.ReasonPhrase}";
                        logger?.LogError(message);
                        throw new HttpRequestException(message);
                    }
                }

                using (ContainerFileLock.Acquire(config.LockFile, LockTimeout))
                {
                    File.WriteAllText(config.JsonFileName, body, new UTF8Encoding(false));
                }
            }

            logger?.Log($"Tag manager container {config.ContainerId} written to {config.JsonFileName}");
        }

        private string BuildUrl()
        {
            string url = $"{config.Domain.TrimEnd('/')}/containers/{Uri.EscapeDataString(config.ContainerId)}.json";
            if (config.Version >= 0)
            {
                url += $"?version={config.Version}";
            }

            return url;
        }
    }
}
