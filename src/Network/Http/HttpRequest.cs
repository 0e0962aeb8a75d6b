using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Network.Http
{
    /// <summary>
    /// BradaTra's HTTP calls, over one shared HttpClient. Each gives the response body whatever the
    /// HTTP status; a connection that fails throws.
    /// </summary>
    internal static class HttpRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// GET the url with the token, and extra headers when not null.
        /// </summary>
        public static Task<string> GetAsync(string url, string tokenType, string tokenValue, IDictionary<string, string> headers)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, url), tokenType, tokenValue, headers);
        }

        /// <summary>
        /// POST the body as UTF-8 JSON to the url with the token, and extra headers when not null.
        /// </summary>
        public static Task<string> PostAsync(string url, string tokenType, string tokenValue, string body, IDictionary<string, string> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            return SendAsync(request, tokenType, tokenValue, headers);
        }

        private static async Task<string> SendAsync(HttpRequestMessage request, string tokenType, string tokenValue, IDictionary<string, string> headers)
        {
            using (request)
            {
                request.Headers.TryAddWithoutValidation("Authorization", tokenType + " " + tokenValue);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
        }
    }
}
