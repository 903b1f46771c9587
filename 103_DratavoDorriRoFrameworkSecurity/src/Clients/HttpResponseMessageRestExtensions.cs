using System.Globalization;
using System.Net.Http;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    public static class HttpResponseMessageRestExtensions
    {
        /// <summary>
        /// Throws <see cref="RestRequestException"/> with the status and the response body when the
        /// response is not a success, for example a 401 for a rejected token.
        /// </summary>
        public static void EnsureRestSuccessStatusCode(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            var content = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
            throw new RestRequestException(
                string.Format(CultureInfo.InvariantCulture, "{0} {1} answered {2} {3}", response.RequestMessage?.Method, response.RequestMessage?.RequestUri, (int)response.StatusCode, response.ReasonPhrase),
                response.StatusCode,
                content);
        }
    }
}
