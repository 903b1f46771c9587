using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Mock
{
    /// <summary>
    /// Model used to receive and respond to mock http requests
    /// </summary>
    [DataContract]
    public class MockRequest : IEquatable<MockRequest>
    {
        /// <summary>
        /// Gets or sets the identifier for the mocked registration
        /// </summary>
        public string? MockId { get; set; }

        /// <summary>
        /// Gets or sets the http method used for the mocked registration
        /// </summary>
        public string? HttpMethod { get; set; }

        /// <summary>
        /// Gets or sets the url that will be watched to get matching http requests
        /// </summary>
        [DataMember(Name = "targetUrl")]
        public string? TargetUrl { get; set; }

        /// <summary>
        /// Gets or sets the content needed in a http request before returning fake data
        /// Leave this property null to return fake data regardless of request content
        /// </summary>
        [DataMember(Name = "targetContent")]
        public string? TargetContent { get; set; }

        /// <summary>
        /// Gets or sets the headers needed in a http request for before returning fake data
        /// Leave this property null to return fake data regardless of request headers
        /// </summary>
        [DataMember(Name = "targetHeaders")]
        public IDictionary<string, string[]>? TargetHeaders { get; set; }

        /// <summary>
        /// Gets or sets the query string parameters needed in a http request for before returning fake data
        /// The property to match in the query string parameter must be lowercased e.g. filter
        /// Leave this property null to return fake data regardless of the query string parameters
        /// </summary>
        [DataMember(Name = "queryStringParams")]
        public IDictionary<string, string[]>? QueryStringParams { get; set; }

        /// <summary>
        /// Gets or sets the response code to be returned
        /// Leave this property null to pass the response code directly the request sent to the actual service
        /// </summary>
        [DataMember(Name = "responseCode")]
        public HttpStatusCode? ResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the content type to be returned
        /// Leave this property null to pass the response headers directly the request sent to the actual service
        /// </summary>
        [DataMember(Name = "responseContentType")]
        public string? ResponseContentType { get; set; }

        /// <summary>
        /// Gets or sets the headers to be returned
        /// Leave this property null to pass the response headers directly the request sent to the actual service
        /// </summary>
        [DataMember(Name = "responseHeaders")]
        public IDictionary<string, string[]>? ResponseHeaders { get; set; }

        /// <summary>
        /// Gets or sets a flag to overwrite mocks that have the same targetUrl, targetContent, method and headers
        /// This prevents duplicate mocks of the same request
        /// </summary>
        [DataMember(Name = "overwriteExistingSetup")]
        public bool OverwriteExistingSetup { get; set; }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Upper-casing with the invariant culture keeps the hash in line with the
            // case-insensitive Equals, so "get" and "GET" land in the same bucket.
            var method = HttpMethod != null
                ? HttpMethod.ToUpperInvariant()
                : string.Empty;
            var targetUrl = TargetUrl != null
                ? TargetUrl.ToUpperInvariant()
                : string.Empty;
            var targetContent = TargetContent != null
                ? TargetContent.ToUpperInvariant()
                : string.Empty;
            // Header and query hashes are plain sums, so dictionary order and value order do not
            // change the result.
            var targetHeadersHashCode = 0;
            if (TargetHeaders != null)
            {
                foreach (var configPair in TargetHeaders)
                {
                    // Keys and values keep their case here, while Equals compares them
                    // case-sensitively too, so the two agree.
                    targetHeadersHashCode += configPair.Key.GetHashCode() * 17;
                    targetHeadersHashCode += (configPair.Value ?? Array.Empty<string>())
                        .Aggregate(0, (hash, val) => hash + ((val?.GetHashCode() ?? 0) * 17));
                }
            }
            var targetQueryStringParamsHashCode = 0;
            if (QueryStringParams != null)
            {
                foreach (var configPair in QueryStringParams)
                {
                    targetQueryStringParamsHashCode += configPair.Key.GetHashCode() * 17;
                    targetQueryStringParamsHashCode += (configPair.Value ?? Array.Empty<string>())
                        .Aggregate(0, (hash, val) => hash + ((val?.GetHashCode() ?? 0) * 17));
                }
            }

            // MockId, responses and OverwriteExistingSetup are left out, so mocks differing only
            // in their response hash and compare as the same request.
            return targetUrl.GetHashCode() * 17
                + targetContent.GetHashCode() * 17
                + method.GetHashCode() * 17
                + targetHeadersHashCode
                + targetQueryStringParamsHashCode;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as MockRequest);
        }

        /// <summary>
        /// Equals implementation for MockRequest.
        /// </summary>
        /// <param name="other">The other MockRequest</param>
        /// <returns>True if the MockRequests are equal</returns>
        public bool Equals(MockRequest? other)
        {
            if (other == null)
            {
                return false;
            }

            // Null and null compare equal for each string, so two mocks both lacking content still
            // match.
            return string.Equals(HttpMethod, other.HttpMethod, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(TargetUrl, other.TargetUrl, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(TargetContent, other.TargetContent, StringComparison.InvariantCultureIgnoreCase)
                && DictionaryEquals(TargetHeaders, other.TargetHeaders)
                && DictionaryEquals(QueryStringParams, other.QueryStringParams);
        }

        /// <summary>
        /// Compares two dictionaries by their keys and values.
        /// </summary>
        /// <param name="first">The first dictionary</param>
        /// <param name="second">The second dictionary</param>
        /// <returns>True if both dictionaries hold the same entries</returns>
        private static bool DictionaryEquals(IDictionary<string, string[]>? first, IDictionary<string, string[]>? second)
        {
            // Same reference, including both null, counts as equal; one null against an empty
            // dictionary does not. Array values must match in order, so ["a","b"] differs from
            // ["b","a"] even though both hash the same.
            return ReferenceEquals(first, second)
                || (first != null && second != null
                    && first.Count == second.Count
                    && first.All(pair => second.TryGetValue(pair.Key, out var values)
                        && (ReferenceEquals(pair.Value, values)
                            || (pair.Value != null && values != null && pair.Value.SequenceEqual(values)))));
        }
    }
}
