using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace MELVOLIX.Libraries.Http
{
    /// <summary>
    /// Sends HTTP requests behind an interface so callers can be tested without a server.
    /// </summary>
    public interface IHttpProvider
    {
        /// <summary>
        /// The Authorization header sent with every later request.
        /// </summary>
        void SetAuthorisation(AuthenticationHeaderValue authorisation);

        Task<HttpResponseMessage> PutAsync(string url, HttpContent content);
    }
}
