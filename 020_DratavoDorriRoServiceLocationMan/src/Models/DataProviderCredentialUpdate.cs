/*
 * Positional record for one credential change on a data provider, with its members bound to
 * explicit camelCase JSON names.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;
/// <summary>
/// Key is optional and defaults to an empty string when the caller leaves it out.
/// </summary>
public record DataProviderCredentialUpdate(
    [property: JsonPropertyName("credentialType")] CredentialType CredentialType,
    [property: JsonPropertyName("secret")] string Secret,
    [property: JsonPropertyName("key")] string Key = "");
