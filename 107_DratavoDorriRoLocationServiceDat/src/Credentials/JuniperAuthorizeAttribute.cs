using Microsoft.AspNetCore.Mvc;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Credentials;

/// <summary>
/// Represents an attribute that can be applied to classes or methods to ensure that requests are authorized as
/// Juniper Positions.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class JuniperAuthorizeAttribute : TypeFilterAttribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JuniperAuthorizeAttribute"/> class, applying authorization
    /// requirements for requests associated with a Juniper position.
    /// </summary>
    public JuniperAuthorizeAttribute() : base(typeof(JuniperAuthorizationFilter))
    {
        // TypeFilterAttribute passes Arguments to the filter's constructor, filling the parameters
        // that dependency injection cannot supply, so JuniperAuthorizationFilter receives
        // CredentialType.Juniper as the credential type to check.
        Arguments = [CredentialType.Juniper];
    }
}
