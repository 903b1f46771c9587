/*
 * Declares asynchronously building a LiveViewParsedRequest from a parsed query and an Azure token
 * that may be null.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    interface IApiRequestBuilder
    {
        // Builds a request
        Task<LiveViewParsedRequest> BuildAsync(ParsedApiQuery parsedQuery, string? azureToken);
    }

}
