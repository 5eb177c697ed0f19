using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MELVOLIX.Libraries.Http
{
    /// <summary>
    /// The <see cref="IHttpProvider"/> over the HttpClient it is given.
    /// </summary>
    public class HttpClientProvider : IHttpProvider
    {
        private readonly HttpClient _httpClient;

        public HttpClientProvider(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Sets the default Authorization header, so it applies to every later request sent through
        /// the shared HttpClient, not only the next one.
        /// </summary>
        public void SetAuthorisation(AuthenticationHeaderValue authorisation)
        {
            _httpClient.DefaultRequestHeaders.Authorization = authorisation;
        }

        public Task<HttpResponseMessage> PutAsync(string url, HttpContent content)
        {
            return _httpClient.PutAsync(url, content);
        }
    }
}
