/*
 * Declares turning a query string into a ParsedApiQuery.
 */
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi
{
    interface IApiQueryParser
    {
        // Parses query
        ParsedApiQuery Parse(string query);
    }

}
