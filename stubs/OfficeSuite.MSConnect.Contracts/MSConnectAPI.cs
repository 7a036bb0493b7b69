// Stand-in for OfficeSuite.MSConnect.Contracts' MSConnectAPI: the account service call that trades a sign-in for an exchange code.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OfficeSuite.MSConnect.Contracts
{
    /// <summary>
    /// Client of the account service.
    /// Request/response shape (the stand-in's own): <c>POST {url}</c> with
    /// <c>Content-Type: application/json</c>, <c>Authorization: Bearer {token}</c>, <c>X-Api-Key: {apiKey}</c>
    /// (only when the key is not empty), <c>Accept-Language: {language}</c> (when set) and the body
    /// <c>{"appId","buildVersion","accountId","clientAppId"}</c>. A 2xx answer carries
    /// <c>{"exchangeCode": "..."}</c>; any other status, or an answer without a non-empty exchangeCode, throws.
    /// </summary>
    public class MSConnectAPI
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly string appId;
        private readonly string apiKey;
        private readonly string url;
        private readonly string language;
        private readonly string buildVersion;

        /// <summary>
        /// Creates a client that calls <paramref name="url"/> on behalf of the application <paramref name="appId"/>.
        /// </summary>
        public MSConnectAPI(string appId, string apiKey, string url, string language, string buildVersion)
        {
            this.appId = appId;
            this.apiKey = apiKey;
            this.url = url ?? throw new ArgumentNullException(nameof(url));
            this.language = language;
            this.buildVersion = buildVersion;
        }

        /// <summary>
        /// Asks the service for a one-time code that lets <paramref name="clientAppId"/> (e.g. the web dashboard)
        /// open the session of <paramref name="accountId"/> without a new sign-in.
        /// </summary>
        public async Task<string> GetExchangeCode(string accountId, string token, string clientAppId, CancellationToken ct)
        {
            var body = new JObject
            {
                ["appId"] = appId,
                ["buildVersion"] = buildVersion,
                ["accountId"] = accountId,
                ["clientAppId"] = clientAppId
            };

            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                if (!string.IsNullOrEmpty(apiKey))
                {
                    request.Headers.Add("X-Api-Key", apiKey);
                }

                if (!string.IsNullOrEmpty(language))
                {
                    request.Headers.TryAddWithoutValidation("Accept-Language", language);
                }

                using (HttpResponseMessage response = await Client.SendAsync(request, ct).ConfigureAwait(false))
                {
                    string answer = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(
                            $"Exchange code request to {url} answered {(int)response.StatusCode} {response.ReasonPhrase}: {answer}");
                    }

                    string exchangeCode;
                    try
                    {
                        exchangeCode = (string)JObject.Parse(answer)["exchangeCode"];
                    }
                    catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
                    {
                        throw new FormatException($"Exchange code answer from {url} is not the expected JSON object.", e);
                    }

                    if (string.IsNullOrEmpty(exchangeCode))
                    {
                        throw new FormatException($"Exchange code answer from {url} holds no exchangeCode.");
                    }

                    return exchangeCode;
                }
            }
        }
    }
}
