/*
 * Matches request URIs against a route template and rewrites matched requests to a destination
 * route. The constructor joins the host endpoint and source route into one anchored, compiled
 * regex whose named groups come from the {name} placeholders. Matches checks the HTTP method and
 * path, then copies each captured group into the caller's dictionary. MapRequestUri fills the
 * destination route's placeholders from that same dictionary, appends any captured sub-route and
 * adds default query parameters. Matches must therefore fill the dictionary before MapRequestUri
 * is called, or a destination placeholder lookup throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public class ServiceAdapterMapping
    {
        /// <summary>
        /// Name of the regex group that captures the rest of the path when sub-routes are matched;
        /// it is also the key the captured tail is stored under in the request values.
        /// </summary>
        public const string SubRoutePlaceholder = "subRoute";

        public string SourceRoute { get; private set; }

        public string DestinationRoute { get; private set; }

        public bool ApplyGroup { get; private set; }
        
        /// <summary>
        /// When true, the source regex is left open at the end and the remaining path is appended
        /// to the destination route.
        /// </summary>
        private bool MatchSubRoutes { 
            get; 
            set; 
        }

        private Regex SourceRouteRegex
        {
            get;
            set;
        }

        private List<string> SourceRoutePlaceholders
        {
            get;
            set;
        }

        private List<string> DestinationRoutePlaceholders
        {
            get;
            set;
        }

        /// <summary>
        /// Upper-cased with the invariant culture so Matches compares methods case-insensitively;
        /// null accepts every method.
        /// </summary>
        private string[] RequestMethods
        {
            get;
            set;
        }

        /// <summary>
        /// Never null after construction; each entry is added to the outgoing query only when the
        /// request lacks that key or its value is empty.
        /// </summary>
        private Dictionary<string, string> DefaultQueryParameters
        {
            get;
            set;
        }

        public ServiceAdapterMapping(string hostEndPoint, string sourceRoute, string destinationRoute, bool matchSubRoutes, IEnumerable<string> requestMethods)
            : this(hostEndPoint, sourceRoute, destinationRoute, matchSubRoutes, requestMethods, null, false) { }

        public ServiceAdapterMapping(string hostEndPoint, string sourceRoute, string destinationRoute, bool matchSubRoutes, IEnumerable<string> requestMethods,
            Dictionary<string, string> defaultQueryParameters, bool applyGroup)
        {
            if(hostEndPoint == null)
            {
                throw new ArgumentNullException("hostEndPoint");
            }

            if(sourceRoute == null)
            {
                throw new ArgumentNullException("sourceRoute");
            }

            MatchSubRoutes = matchSubRoutes;
            SourceRoute = sourceRoute;

            // Both parts get a trailing slash so they join with a separator: hostEndPoint "api"
            // and sourceRoute "devices/{id}" give "api/devices/{id}/".
            string endPointSourceRoute = EnsureHasTrailingSlash(hostEndPoint) + EnsureHasTrailingSlash(sourceRoute);
            SourceRoutePlaceholders = GetPlaceholders(endPointSourceRoute);
            SourceRouteRegex = CreateRouteRegex(endPointSourceRoute, SourceRoutePlaceholders, matchSubRoutes);

            DestinationRoutePlaceholders = GetPlaceholders(destinationRoute);
            DestinationRoute = destinationRoute;

            RequestMethods = requestMethods == null ? null : requestMethods.Select(s => s.ToUpper(CultureInfo.InvariantCulture)).ToArray();

            DefaultQueryParameters = defaultQueryParameters ?? new Dictionary<string, string>();
            ApplyGroup = applyGroup;
        }

        public bool Matches(Uri uri, string requestMethod, Dictionary<string, string> requestValues)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            
            if (requestMethod == null)
            {
                throw new ArgumentNullException("requestMethod");
            }

            if (RequestMethods != null && !RequestMethods.Contains(requestMethod.ToUpper(CultureInfo.InvariantCulture)))
            {
                return false;
            }

            string path = EnsureHasTrailingSlash(uri.AbsolutePath);
            Match match = SourceRouteRegex.Match(path);
            // Groups are copied only on success, and a null dictionary turns this into a pure
            // match test. Add throws if the dictionary already holds one of the group names, so
            // pass a fresh one per call.
            if (match.Success && requestValues != null)
            {
                // GetGroupNames also yields "0" for the whole match, so that key is stored too.
                // Example: pattern "^/api/devices/(?<id>.*?)/$" against "/api/devices/5/" stores
                // id = "5".
                foreach(string name in SourceRouteRegex.GetGroupNames())
                {
                    if(match.Groups[name].Captures.Count > 0)
                    {
                        string capturedValue = match.Groups[name].Value;
                        // Example with sub-routes on: "/api/devices/5/status" is matched as
                        // "/api/devices/5/status/", so subRoute captures "status/" and becomes
                        // "status"; a request path that already ended in "/" keeps its slash.
                        if (name == SubRoutePlaceholder && !String.IsNullOrEmpty(capturedValue) && uri.AbsolutePath.Length > 0 && uri.AbsolutePath[uri.AbsolutePath.Length - 1] != '/')
                        {
                            //If we were asked to return the full route value, don't return the extra trailing slash we added to make the regex match happy
                            capturedValue = capturedValue.Substring(0, capturedValue.Length - 1);
                        }
                        requestValues.Add(name, capturedValue);
                    }
                }
            }

            return match.Success;
        }

        /// <summary>
        /// The built relative route is resolved against desinationServiceBaseUri by the standard
        /// Uri rules, so a leading "/" in the destination route replaces the base path.
        /// </summary>
        public Uri MapRequestUri(Uri uri, Uri desinationServiceBaseUri, Dictionary<string, string> requestValues)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (requestValues == null)
            {
                throw new ArgumentNullException("requestValues");
            }

            string queryString = GetMappedQueryString(uri);

            return new Uri(desinationServiceBaseUri, GetDestinationRoute(requestValues) + queryString);
        }
        
        /// <summary>
        /// Callers pass only values already checked for null; a null source would throw on
        /// EndsWith.
        /// </summary>
        private static string EnsureHasTrailingSlash(string source)
        {
            if (!source.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                source += "/";
            }

            return source;
        }

        /// <summary>
        /// The lazy pattern stops at the first closing brace, so "{a}/{b}" yields "a" and "b"
        /// rather than one long match; Substring strips the braces.
        /// </summary>
        private static List<string> GetPlaceholders(string routeValue)
        {
            const string placeholderRegexPattern = @"{.*?}";
            MatchCollection placeholderMatches = Regex.Matches(routeValue, placeholderRegexPattern, RegexOptions.None, TimeSpan.FromSeconds(2));
            List<string> placeholders = new List<string>();

            foreach (object m in placeholderMatches)
            {
                string match = m.ToString();
                string placeholder = match.Substring(1, match.Length - 2);
                placeholders.Add(placeholder);
            }

            return placeholders;
        }

        /// <summary>
        /// Only placeholders are replaced; the rest of the route text goes into the pattern
        /// unescaped, so characters such as '.' keep their regex meaning.
        /// </summary>
        private static Regex CreateRouteRegex(string routeValue, List<string> placeholders, bool matchSubRoutes)
        {
            StringBuilder regexBuilder = new StringBuilder(routeValue);
            // Anchors at the start and adds a leading slash when missing, because Uri.AbsolutePath
            // always starts with "/".
            regexBuilder.Insert(0, routeValue.StartsWith("/", StringComparison.Ordinal) ? "^" : "^/");

            foreach (string placeholder in placeholders)
            {
                // Each placeholder becomes a lazy named group, so it takes the shortest text that
                // still lets the following literal match.
                regexBuilder.Replace("{" + placeholder + "}", "(?<" + placeholder + ">.*?)");
            }

            // Without sub-routes, "$" requires the path to end right after the template; with
            // them, the greedy tail group takes everything left, including the slash Matches
            // appends.
            if (!matchSubRoutes)
            {
                regexBuilder.Append("$");
            }
            else
            {
                regexBuilder.Append("(?<" + SubRoutePlaceholder + ">.*)");
            }

            return new Regex(regexBuilder.ToString(), RegexOptions.Compiled, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// uri.Query already starts with "?" when non-empty. Length 0 gets "?"; length 1 means only
        /// "?", so no "&amp;" is needed. Example: an empty query with default a=1 gives "?a=1", and
        /// "?x=2" gives "?x=2&amp;a=1".
        /// </summary>
        private string GetMappedQueryString(Uri uri)
        {
            StringBuilder queryStringBuilder = new StringBuilder(uri.Query);
            var queryStringDic = uri.ParseQueryString();

            foreach (var param in DefaultQueryParameters)
            {
                if (String.IsNullOrEmpty(queryStringDic[param.Key]))
                {
                    if (queryStringBuilder.Length == 0)
                    {
                        queryStringBuilder.Append('?');
                    }
                    else if (queryStringBuilder.Length > 1)
                    {
                        queryStringBuilder.Append('&');
                    }

                    queryStringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "{0}={1}", param.Key, param.Value));
                }
            }

            return queryStringBuilder.ToString();
        }

        /// <summary>
        /// Placeholders are replaced with the values Matches captured, and a placeholder the source
        /// route never captured throws KeyNotFoundException. Example: "v2/items/{id}" with id "5"
        /// and subRoute "status" becomes "v2/items/5/status". A slash is inserted only when the
        /// route lacks one and the sub-route is non-empty.
        /// </summary>
        private string GetDestinationRoute(Dictionary<string, string> requestValues)
        {
            StringBuilder destinationRouteBuilder = new StringBuilder(DestinationRoute);

            foreach(string placeholder in DestinationRoutePlaceholders)
            {
                destinationRouteBuilder.Replace("{" + placeholder + "}", requestValues[placeholder]);
            }           

            if (MatchSubRoutes && requestValues.ContainsKey(SubRoutePlaceholder))
            {
                string subRoute = requestValues[SubRoutePlaceholder];

                if (destinationRouteBuilder.Length > 0
                    && destinationRouteBuilder[destinationRouteBuilder.Length - 1] != '/'
                    && !String.IsNullOrEmpty(subRoute))
                {
                    destinationRouteBuilder.Append('/');
                }
                destinationRouteBuilder.Append(subRoute);
            }

            return destinationRouteBuilder.ToString();
        }
    }
}
