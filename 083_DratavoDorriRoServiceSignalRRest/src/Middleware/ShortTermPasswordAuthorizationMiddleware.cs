/*
 * Gates HTTP requests on a short-term password passed in the query string. Requests whose path
 * contains a ping or stp segment pass through untouched. Other requests need a value that the
 * credentials provider accepts, and its principal then becomes the request user. The rest get 403
 * with a reason phrase and never reach the next middleware.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Dratavo.DorriRo.Framework.SelfHost.Middleware;
using Dratavo.DorriRo.Service.SignalR.RestApi.Providers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Middleware
{
    public class ShortTermPasswordAuthorizationMiddleware : OwinMiddleware
    {
        #region Private Constants

        private const string AccessTokenKey = "stp";

        #endregion Private Constants


        #region Private Fields

        private readonly IClientCredentialsProvider _clientCredentialsProvider;

        #endregion Private Fields


        #region Constructors

        public ShortTermPasswordAuthorizationMiddleware(RequestDelegate next, IClientCredentialsProvider clientCredentialsProvider)
            : base(next)
        {
            _clientCredentialsProvider = clientCredentialsProvider;
        }

        #endregion Constructors


        #region Public methods

        public Task Invoke(HttpContext context)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context)); 
            // exclude stp and ping requests from authorization by token
            if (HasPathSegment(context.Request.Path, "ping") ||
                HasPathSegment(context.Request.Path, "stp")) 
            {
                return Next(context);
            }

            // A missing parameter yields empty values, which fail the check below and lead to 403.
            var accessToken = context.Request.Query[AccessTokenKey];
            if (!string.IsNullOrEmpty(accessToken))
            {
                var user = _clientCredentialsProvider.CheckShortTermPassword(accessToken);
                if (user != null)
                {
                    // The provider's principal must be a ClaimsPrincipal, or this cast throws.
                    context.User = (ClaimsPrincipal)user;
                    return Next(context);
                }
            }

            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            var responseFeature = context.Features.Get<IHttpResponseFeature>();
            responseFeature.ReasonPhrase = string.Format(CultureInfo.InvariantCulture, Resources.ShortTermPasswordMissingReasonPhrase, AccessTokenKey);
            // Returning a completed task without calling Next ends the pipeline here with the 403
            // response.
            return EmptyResult;
        }

        private static readonly Task EmptyResult = Task.FromResult(0);

        /// <summary>
        /// Matches whole, case-sensitive segments: "/api/ping" matches "ping", while "/api/pings"
        /// and "/api/Ping" do not. A null path yields no segments and returns false.
        /// </summary>
        private static bool HasPathSegment(PathString path, string segment)
        {
            var segments = path.Value?.Split('/', StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            return segments.Any(s => string.Equals(s, segment, StringComparison.Ordinal));
        }

        #endregion Public methods
    }
}
