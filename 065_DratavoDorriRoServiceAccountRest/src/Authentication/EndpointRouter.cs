/*
 * Chooses the IdentityServer endpoint handler for an incoming HTTP request. Paths under /oauth2
 * are first rewritten to /connect. The rewritten path is then looked up in a fixed map from the
 * token path and the configured authorize URI to endpoint names. Otherwise each registered
 * endpoint's own path is compared with the original request path. A matched endpoint yields a
 * handler only if the IdentityServer options enable it and the request's service provider can
 * resolve its handler type; otherwise, and when nothing matches, null is returned.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Dratavo.IdentityServer4.Configuration;
using Dratavo.IdentityServer4.Hosting;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Extensions;
using System;
using System.Collections.Generic;
using Endpoint = Dratavo.IdentityServer4.Hosting.Endpoint;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    internal class EndpointRouter : IEndpointRouter
    {
        private readonly IEnumerable<Endpoint> _endpoints;
        private readonly IdentityServerOptions _options;
        private readonly ILogger _logger;
        private readonly OAuthConfigSection _authConfig;
        /// <summary>
        /// The map is built anew on each access, so the configured authorize URI is read again for
        /// every lookup. That URI must not be null, because it becomes a dictionary key.
        /// </summary>
        private Dictionary<string, string> EndpointMapping => new Dictionary<string, string>
        {
            [TokenEndpoint] = "Token",
            [AuthorizeEndpoint] = "Authorize"
        };

        private string TokenEndpoint => "/connect/token";

        private string AuthorizeEndpoint => _authConfig.ValraNixProvider.AuthorizeEndPointUri;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndpointRouter"/> class.
        /// </summary>
        /// <param name="endpoints">The endpoints.</param>
        /// <param name="options">The options.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="authConfig">The AuthConfig</param>
        /// <exception cref="System.ArgumentNullException">
        /// endpoints
        /// or
        /// options
        /// or
        /// logger
        /// or
        /// authConfig
        /// </exception>
        public EndpointRouter(IEnumerable<Endpoint> endpoints, IdentityServerOptions options, ILogger<EndpointRouter> logger, OAuthConfigSection authConfig)
        {
            _endpoints = endpoints ?? throw new ArgumentNullException(nameof(endpoints));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _authConfig = authConfig ?? throw new ArgumentNullException(nameof(authConfig));
        }

        /// <summary>
        /// Finds an endpoint handler that can handle the request.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <returns>
        /// The endpoint handler.
        /// </returns>
        public IEndpointHandler Find(HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var requestPath = context.Request.Path;
            // Example: /oauth2/token leaves remainingPath /token, giving /connect/token, which
            // maps to the Token endpoint. The prefix test ignores case, but the remaining segments
            // keep their own case.
            if (requestPath.StartsWithSegments(new PathString("/oauth2"), StringComparison.OrdinalIgnoreCase, out var remainingPath))
            {
                requestPath = new PathString("/connect") + remainingPath;
            }

            // The map lookup uses the default case-sensitive string comparison, unlike the
            // fallback loop below.
            if (EndpointMapping.ContainsKey(requestPath))
            {
                var endpointName = EndpointMapping[requestPath];
                var endpoint = GetEndpointByName(endpointName);
                return GetHandlerByEndpoint(endpoint, context);
            }

            // The fallback compares the untouched request path, ignoring case. An /oauth2 path
            // that is not in the map therefore matches here only if an endpoint is registered
            // under that exact path.
            foreach (var endpoint in _endpoints)
            {
                var path = endpoint.Path;

                if (context.Request.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    var type = endpoint.Name;
                    _logger.LogDebug("Request path {Path} matched to endpoint type {Endpoint}", context.Request.Path, type);
                    return GetHandlerByEndpoint(endpoint, context);
                }
            }

            _logger.LogTrace("No endpoint entry found for request path: {Path}", context.Request.Path);

            return null;
        }

        /// <summary>
        /// Returns the first endpoint whose Name equals the given name exactly, or null when none
        /// does.
        /// </summary>
        private Endpoint GetEndpointByName(string name)
        {
            Endpoint selectedEndpoint = null;

            foreach (var endpoint in _endpoints)
            {
                if (endpoint.Name == name)
                {
                    selectedEndpoint = endpoint;
                    break;
                }
            }

            return selectedEndpoint;
        }

        private IEndpointHandler GetHandlerByEndpoint(Endpoint endpoint, HttpContext context)
        {
            if (_options.Endpoints.IsEndpointEnabled(endpoint))
            {
                // Resolves the handler type from the request's service provider. A type that is
                // not registered, or that is not an IEndpointHandler, falls through to the null
                // return.
                if (context.RequestServices.GetService(endpoint.Handler) is IEndpointHandler endpointHandler)
                {
                    _logger.LogDebug("Endpoint enabled: {Endpoint}, successfully created handler: {EndpointHandler}", endpoint.Name, endpoint.Handler.FullName);
                    return endpointHandler;
                }

                _logger.LogDebug("Endpoint enabled: {Endpoint}, failed to create handler: {EndpointHandler}", endpoint.Name, endpoint.Handler.FullName);
            }
            else
            {
                _logger.LogWarning("Endpoint disabled: {Endpoint}", endpoint.Name);
            }

            return null;
        }
    }

}
