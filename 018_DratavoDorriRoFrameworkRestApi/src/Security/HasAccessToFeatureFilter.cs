using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using System;

namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Validates if the user has the right permissions to access the feature.
    /// make sure the request contains a parameter named 'id' or use the parameterized constructor.
    /// </summary>
    public class HasAccessToFeatureFilter : IAsyncActionFilter
    {
        private readonly IAccessControlService accessControlService;
        private readonly ResourceType resourceType;
        private readonly string[] permissions;
        private readonly string parameterName;

        /// <summary>
        /// Initializes a new instance of the HasAccessToFeatureFilter.
        /// </summary>
        /// <param name="accessControlService">The access control service.</param>
        /// <param name="parameterName">The request query parameter name to search in the model.</param>
        /// <param name="resourceType">The resource type.</param>
        /// <param name="permissions">The permissions.</param>
        /// <exception cref="InvalidOperationException">Resource type cannot be General</exception>
        public HasAccessToFeatureFilter(IAccessControlService accessControlService, string parameterName, ResourceType resourceType, string[] permissions)
        {
            if (resourceType == ResourceType.General)
            {
                throw new InvalidOperationException("Resource type cannot be General");
            }

            this.accessControlService = accessControlService;
            this.resourceType = resourceType;
            this.permissions = permissions;
            this.parameterName = parameterName;
        }

        /// <summary>
        /// Checks if the user is authorized or not, depending if the user has access to the requested feature.
        /// If it is not authorized, it returns a forbidden status.
        /// </summary>
        /// <param name="context">The action executing context.</param>
        /// <param name="next">The action to be executed if user is authorized.</param>
        /// <returns>Task of execution.</returns>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (next is null)
            {
                throw new ArgumentNullException(nameof(next));
            }

            var principal = context.HttpContext?.User;
            if (principal?.Identity is null)
            {
                context.Result = new UnauthorizedResult();
                return;
            }

            if (principal.Identity.IsSystemAdministrator())
            {
                await next();
                return;
            }

            if (!context.ActionArguments.ContainsKey(this.parameterName) ||
                !int.TryParse(context.ActionArguments[this.parameterName].ToString(), out var id))
            {
                context.Result = new BadRequestResult();
                return;
            }

            var permissions = this.permissions.ToList();
            var isAllowed = await this.accessControlService.IsUserAllowedFeature(principal.Identity, this.resourceType, id, permissions);

            if (!isAllowed)
            {
                context.Result = new ForbidResult();
                return;
            }

            await next();
        }
    }
}
