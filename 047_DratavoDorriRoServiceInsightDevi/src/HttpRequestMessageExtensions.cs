using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api
{
    public static class HttpRequestMessageExtensions
    {
        /// <summary>
        /// Converts a HttpRequestMessage query parameters string to a dictionary of key value pairs
        /// </summary>
        public static IDictionary<string, string> Query(this HttpRequestMessage httpRequestMessage)
        {
            // Keys repeated in the query string come back as one comma-joined value, so each key
            // maps to one string.
            var queryStringParams = httpRequestMessage.RequestUri.ParseQueryString();
            // A value with no key gives a null key, which ToDictionary rejects, so it is skipped.
            return queryStringParams.AllKeys.Where(key => key != null).ToDictionary(key => key, key => queryStringParams[key]);
        }

    }
}
