/*
 * Turns the query string of a request's URI into a key-to-value dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Dratavo.Insight.DeviceAnalysis.Api
{
    public static class HttpRequestMessageExtensions
    {
        public static IDictionary<string, string> Query(this HttpRequestMessage httpRequestMessage)
        {
            var queryCollection = httpRequestMessage.RequestUri.ParseQueryString();

            // Parameters without a name give null keys, and these are dropped because a dictionary
            // cannot hold a null key.
            return queryCollection.AllKeys.Where(key => key != null).ToDictionary(key => key, key => queryCollection[key]);
        }
    }
}
