/*
 * Contract for HTTP POSTs to a base URL, port and endpoint with a token, taking either ready
 * HttpContent or an object sent as JSON.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Ida.Server.Common
{
    interface IHttpService
    {
        Task<HttpResponseMessage> HttpPostAsync(string baseUrl, int port, HttpContent content, string endpointName, string token);

        Task<HttpResponseMessage> HttpPostJsonAsync(string baseUrl, int port, object content, string endpointName, string token);
    }
}
