/*
 * ASP.NET Core authorization filter that checks a request's login and password against a data
 * provider's stored Basic_Auth credential. Credentials come from the cache first and, on a miss,
 * from the repository, and the outcome is written back to the cache. Each failure sets a 401
 * result and bumps the telemetry counter; on success it adds name and provider id claims to the
 * current user. Subclasses can add checks by overriding ExtraAuthentication, which runs only after
 * the basic check passes.
 */
using EasyCaching.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

public class DataProviderAuthorizationFilter : IAsyncAuthorizationFilter
{
    private readonly IEasyCachingProvider _cache;
    private readonly IDataProviderRepository _repo;
    private readonly ILogger<DataProviderAuthorizationFilter> _logger;
    private readonly IDataAdapterTelemetry _telemetry;
    public CredentialType ProviderCredentialType { get; }
    public DataProviderType DataProviderType { get; }
    /// <summary>
    /// Header names to read credentials from; when both equal the Authorization header, the Basic
    /// scheme is parsed instead.
    /// </summary>
    public (string LoginHeaderName, string PasswordHeaderName) CustomHeaders { get; }

    public DataProviderAuthorizationFilter(
        IEasyCachingProviderFactory cache,
        IDataProviderRepository repo,
        ILogger<DataProviderAuthorizationFilter> logger,
        IDataAdapterTelemetry telemetry,
        CredentialType providerCredentialType,
        DataProviderType providerType,
        (string, string) customHeaders)
    {
        ArgumentNullException.ThrowIfNull(cache, nameof(cache));
        ArgumentNullException.ThrowIfNull(repo, nameof(repo));

        _cache = cache.GetDefaultCacheProvider();
        _repo = repo;
        _logger = logger;
        _telemetry = telemetry;

        ProviderCredentialType = providerCredentialType;
        DataProviderType = providerType;
        CustomHeaders = customHeaders;
    }

    public Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        ArgumentNullException.ThrowIfNull(context, nameof(context));

        // The null check runs before the async part, so a null context throws to the caller rather
        // than inside the returned task.
        return CoreOnAuthorizationAsync(context);
    }

    protected async Task CoreOnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var (login, password) = context.HttpContext.Request.GetAuthenticationData(CustomHeaders);
        // A malformed or absent Basic header yields a null login, so it fails here too.
        if (login is null || password is null)
        {
            context.Result = new UnauthorizedResult();
            _logger.LogDebug("Event is unauthorized. Either login or password is absent.");

            _telemetry.IncrementInvalidAuthorizationCounter();

            return;
        }

        var credentials = await GetCredential(login);

        // The Basic_Auth check must come first, because BasicCredential throws when that entry is
        // missing.
        if (!credentials.Credentials.ContainsKey(CredentialType.Basic_Auth) || !credentials.BasicCredential.IsValid(ProviderCredentialType, login, password))
        {
            context.Result = new UnauthorizedResult();
            _logger.LogDebug("Event is unauthorized. Event provider is not authorized.");
            _telemetry.IncrementInvalidAuthorizationCounter();
            return;
        }

        if (!await ExtraAuthentication(context, credentials))
        {
            // Only results with a status code of 400 or above are counted in telemetry.
            if (context.Result is StatusCodeResult { StatusCode: >= 400 })
            {
                _telemetry.IncrementInvalidAuthorizationCounter();
            }

            return;
        }

        // Claims are added only after every check passes; the name claim comes from the stored
        // credential's Key, not from the login sent in the request.
        context.HttpContext.SetNameClaim(credentials.BasicCredential.Key);
        context.HttpContext.SetDataProviderClaim(credentials.ProviderId);
        _logger.LogDebug("Event provider is authorized.");
    }

    protected virtual Task<bool> ExtraAuthentication(AuthorizationFilterContext context, AuthorizationCacheCredentials credentials)
    {
        return Task.FromResult(true);
    }

    private async Task<AuthorizationCacheCredentials> GetCredential(string userName)
    {
        var cachedCredentials = await _cache.GetFromCache(DataProviderType, userName);
        if (cachedCredentials is not null)
        {
            return cachedCredentials;
        }

        var provider = await _repo.GetByIngressUserName(userName, DataProviderType);
        // A provider that lacks the configured credential type is cached as a failure under its
        // own id, so a later update or delete of that provider evicts it.
        if (provider == null || !provider.Credentials.TryGetValue(ProviderCredentialType, out _))
        {
            return await _cache.AddFailToCache(provider?.Id, DataProviderType, userName);
        }

        return await _cache.AddSuccessToCache(provider.Credentials, provider.Id, DataProviderType, userName);
    }
}
