namespace Dratavo.DorriRo.Framework.RestApi.Filters
{
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Dratavo.DorriRo.Framework.Core.Attributes;

    /// <summary>
    /// Answers 404 Not Found for an action whose controller or action carries a
    /// <see cref="FeatureToggleAttribute"/> that is not enabled, as if the feature did not exist.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class FeatureToggleFilterAttribute : Attribute, IAuthorizationFilter
    {
        /// <inheritdoc/>
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (context.ActionDescriptor.EndpointMetadata.OfType<FeatureToggleAttribute>().Any(toggle => !toggle.IsEnabled()))
            {
                context.Result = new NotFoundResult();
            }
        }
    }
}
