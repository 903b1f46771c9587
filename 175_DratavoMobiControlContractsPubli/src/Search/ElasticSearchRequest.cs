/*
 * Describes a raw request to the search engine: an HTTP method, a relative path, and a text
 * payload.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Search
{
    public class ElasticSearchRequest
    {
        public HttpMethod HttpMethod { get; set; }

        public string RelativePath { get; set; }

        public string Payload { get; set; }
    }
}
