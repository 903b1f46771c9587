/*
 * Adds an HMAC-SHA256 body-signature check on top of the base data-provider basic-authentication
 * filter for Juniper requests. The check is skipped when signing is disabled in settings or when
 * the provider has no signing credential. Otherwise it hashes the buffered request body with the
 * stored secret, rewinds the body for model binding, and compares the hex digest with the
 * signature header.
 */
using System.Security.Cryptography;
using EasyCaching.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Credentials;

public class JuniperAuthorizationFilter : DataProviderAuthorizationFilter
{
    private readonly ILogger<JuniperAuthorizationFilter> _logger;
    private readonly bool _isSigningEnabled;

    /// <inheritdoc />
    public JuniperAuthorizationFilter(
        IEasyCachingProviderFactory cache,
        IDataProviderRepository repo,
        ILogger<JuniperAuthorizationFilter> logger,
        IDataAdapterTelemetry telemetry,
        CredentialType providerCredentialType,
        IOptionsMonitor<SigningKeySettings> settings)
        : base(cache, repo, logger, telemetry, providerCredentialType, DataProviderType.Juniper, HttpRequestHelper.BasicAuthentication)
    {
        _logger = logger;
        // Read once at construction, so later option changes do not reach this instance; a null
        // setting means signing is enabled.
        _isSigningEnabled = settings.CurrentValue.IsEnabled ?? true;
    }

    /// <inheritdoc />
    protected override async Task<bool> ExtraAuthentication(AuthorizationFilterContext context, AuthorizationCacheCredentials credentials)
    {
        if (!_isSigningEnabled)
        {
            _logger.LogDebug("Juniper signing not enabled. Skipping SHA signature check.");
            return true;
        }

        if (credentials.SigningCredential == null)
        {
            _logger.LogDebug("Message from legacy Juniper data provider {DataProviderId} detected. Skipping SHA signature check.", credentials.ProviderId);
            return true;
        }

        // A null secret becomes an empty key rather than failing.
        var secret = System.Text.Encoding.Default.GetBytes(credentials.SigningCredential.Secret ?? string.Empty);
        using HMACSHA256 hmac = new(key: secret);
        // Buffering lets the body be read here and read again later by the controller.
        context.HttpContext.Request.EnableBuffering();
        byte[] hashValue = await hmac.ComputeHashAsync(context.HttpContext.Request.Body);
        // Rewinds the stream so model binding sees the full JSON body.
        context.HttpContext.Request.Body.Position = 0;
        // Produces uppercase hex with no dashes, e.g. bytes 0xAB 0x01 give "AB01".
        var expectedHash = BitConverter.ToString(hashValue).Replace("-", string.Empty);
        var sentKey = context.HttpContext.Request.Headers["x-mist-signature-v2"].FirstOrDefault();

        // The comparison ignores case; a missing header yields null and fails the match.
        if (string.Equals(expectedHash, sentKey, StringComparison.OrdinalIgnoreCase))
        {
            _logger.LogTrace("Valid Juniper signature received.");
            return true;
        }

        _logger.LogDebug("Message with invalid SHA signature rejected by Juniper endpoint.");
        // Sets a 400 result on the context and returns false to reject the request.
        context.Result = new BadRequestResult();
        return false;
    }
}
