/*
 * Sends check requests to the service as JSON POSTs and deserializes the reply. Both public
 * methods wrap the codes and client info in an anonymous body with keys c and i and go through
 * SendAsync. SendAsync logs, posts, and turns HTTP 203 and error statuses into TspiotEspException.
 * The logger is optional and may be null.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BralaZa.LandeNor.Piot
{
    public class TspiotEspClient
    {
        private readonly TspiotEspOptions _options;
        private readonly HttpClient _httpClient;
        private readonly IPiotLogger _logger;

        public TspiotEspClient(TspiotEspOptions options, HttpClient httpClient, IPiotLogger logger = null)
        {
            _options = options;
            _httpClient = httpClient;
            _logger = logger;
        }

        public async Task<TspiotCheckResponse> CheckCodesAsync(IEnumerable<TspiotCodeRequest> codes)
        {
            return await SendAsync<TspiotCheckResponse>("/api/v3/codes/check", new
            {
                c = codes,
                i = BuildClientInfo()
            });
        }

        public async Task<TspiotCheckResponse> CheckCodesOfflineAsync(IEnumerable<TspiotCodeRequest> codes)
        {
            return await SendAsync<TspiotCheckResponse>("/api/v3/codes/checkoffline", new
            {
                c = codes,
                i = BuildClientInfo()
            });
        }

        private async Task<T> SendAsync<T>(string path, object body)
        {
            // TrimEnd keeps a BaseUrl that ends in a slash from producing a double slash, since
            // each path starts with one.
            string url = _options.BaseUrl.TrimEnd('/') + path;
            string json = JsonConvert.SerializeObject(body);

            _logger?.Info("REQUEST " + url);
            // The token is sent inside the body, so every occurrence is replaced with *** before
            // logging.
            _logger?.Info(string.IsNullOrEmpty(_options.Token) ? json : json.Replace(_options.Token, "***"));

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                var response = await _httpClient.PostAsync(url, content);
                var responseText = await response.Content.ReadAsStringAsync();

                // Checked before IsSuccessStatusCode because 203 is a 2xx status and would
                // otherwise be parsed as a normal reply; the response text is not logged in this
                // case.
                if (response.StatusCode == HttpStatusCode.NonAuthoritativeInformation)
                {
                    throw new TspiotEspException("Аварийный режим", 203, responseText);
                }

                _logger?.Info("RESPONSE " + url);
                _logger?.Info(responseText);

                if (!response.IsSuccessStatusCode)
                {
                    throw new TspiotEspException(
                        $"HTTP {(int)response.StatusCode}: {responseText}",
                        (int)response.StatusCode,
                        responseText);
                }

                return JsonConvert.DeserializeObject<T>(responseText);
            }
        }

        /// <summary>
        /// Keys n, v, id and t carry the name, version, id and token from the options.
        /// </summary>
        private object BuildClientInfo()
        {
            return new
            {
                n = _options.PmsrName,
                v = _options.PmsrVersion,
                id = _options.PmsrId,
                t = _options.Token
            };
        }
    }
}
