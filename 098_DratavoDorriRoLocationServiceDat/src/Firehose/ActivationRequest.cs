/*
 * Builds an activation request from a caller-supplied dashboard URL and a set of claims. Create
 * puts the claims into a case-insensitive dictionary and checks that all four required claim types
 * are present before reading their values. If any are missing, the comma-joined names are logged
 * at debug level and a FluentValidation exception with one fixed failure is thrown.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;

using FluentValidation;
using FluentValidation.Results;

using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using ValidationException = FluentValidation.ValidationException;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Firehose;

/// <summary>
/// Represents an activation request containing the client's application ID,
/// activation ID, and the URL of the Cisco Spaces API.
/// </summary>
internal sealed record ActivationRequest
{
    internal const string AppIdClaim = "appId";
    internal const string ActivationIdClaim = "activationRefId";
    internal const string BaseUrlClaim = "baseUrl";
    internal const string VersionClaim = "version";

    /// <summary>
    /// ValidateValues checks this list; a claim added here also needs mapping in Create.
    /// </summary>
    static readonly string[] RequiredClaims = [AppIdClaim, ActivationIdClaim, BaseUrlClaim, VersionClaim];

    [JsonPropertyName(AppIdClaim)]
    public required string ApplicationId { get; init; }

    [JsonPropertyName(ActivationIdClaim)]
    public required string ActivationId { get; init; }

    [JsonPropertyName("appDashboardUrl")]
    public required string ApplicationUrl { get; init; }

    /// <summary>
    /// BaseUrl and Version are filled from claims and left out of JSON.
    /// </summary>
    [JsonIgnore]
    public string BaseUrl { get; init; } = "";

    [JsonIgnore]
    public string Version { get; init; } = "";

    public static ActivationRequest Create(string applicationUrl, IEnumerable<Claim> claims, ILogger logger)
    {
        // ToDictionary throws on duplicate claim types, and this includes types that differ only
        // in case, such as "appId" and "APPID".
        var values = claims.ToDictionary(c => c.Type, c => c.Value, StringComparer.OrdinalIgnoreCase);
        // Validation runs before indexing, so missing claims raise the validation exception
        // instead of KeyNotFoundException.
        ValidateValues(values, logger);
        return new ActivationRequest
               {
                   ApplicationUrl = applicationUrl,
                   ApplicationId = values[AppIdClaim],
                   ActivationId = values[ActivationIdClaim],
                   BaseUrl = values[BaseUrlClaim],
                   Version = values[VersionClaim],
               };
    }

    static void ValidateValues(Dictionary<string, string> values, ILogger logger)
    {
        var missedClaims = RequiredClaims.Where(r => !values.ContainsKey(r))
                                         .ToArray();

        if (missedClaims.Length != 0)
        {
            var missedClaimsString = string.Join(',', missedClaims);
            // For example, if "baseUrl" and "version" are missing, this logs "baseUrl,version".
            logger.LogDebug("{CredentialType} required claim(s) {Claims} missed.", CredentialType.CiscoFirehoseWebhook, missedClaimsString);

            throw new ValidationException(
                [
                    new ValidationFailure("Credentials", "Cisco Firehose Activation token signature is invalid")
                    {
                        ErrorCode = "CiscoFirehoseValidationFailure",
                    },
                ]);
        }
    }
}
