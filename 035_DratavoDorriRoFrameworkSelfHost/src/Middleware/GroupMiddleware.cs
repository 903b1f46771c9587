using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// With groups on, records the group a request acts in (X-Group-Id header or groupId query value) as
    /// the RequestGroupId claim of its user, where the GroupId resolution checks and reads it.
    /// </summary>
    public class GroupMiddleware : OwinMiddleware
    {
        public const string GroupIdHeaderName = "X-Group-Id";
        public const string GroupIdQueryName = "groupId";

        public GroupMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            string groupId = context.Request.Headers[GroupIdHeaderName];
            if (string.IsNullOrEmpty(groupId))
            {
                groupId = context.Request.Query[GroupIdQueryName];
            }

            if (FeatureToggles.IsEnabled("Groups")
                && !string.IsNullOrEmpty(groupId)
                && context.User?.Identity is ClaimsIdentity { IsAuthenticated: true } identity
                && !identity.HasClaim(claim => claim.Type == "RequestGroupId"))
            {
                identity.AddClaim(new Claim("RequestGroupId", groupId));
            }

            await Next(context);
        }
    }
}
