/*
 * Attribute that makes MVC create DataProviderAuthorizationFilter, resolving its services from DI
 * and passing Basic_Auth, the provider type and the header names as the remaining constructor
 * arguments.
 */
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class DataProviderAuthorizeAttribute : TypeFilterAttribute
{
    public DataProviderAuthorizeAttribute(DataProviderType providerType) :
        base(typeof(DataProviderAuthorizationFilter))
    => Arguments = [CredentialType.Basic_Auth, providerType, HttpRequestHelper.BasicAuthentication];

    public DataProviderAuthorizeAttribute(DataProviderType providerType, string loginHeaderName, string passwordHeaderName) :
        base(typeof(DataProviderAuthorizationFilter))
    => Arguments = [CredentialType.Basic_Auth, providerType, (loginHeaderName, passwordHeaderName)];
}
