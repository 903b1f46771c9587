using System;
using Microsoft.AspNetCore.Mvc.ApiExplorer;

namespace Dratavo.DorriRo.Framework.SelfHost.Swagger
{
    /// <summary>
    /// Lists a controller in the API documents unless IgnoreApi is set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class ConditionalApiExplorerSettingsAttribute : Attribute, IApiDescriptionVisibilityProvider
    {
        public bool IgnoreApi { get; set; }
    }
}
