/*
 * Extracts a login and password from a request, either from two named headers or by decoding a
 * Basic Authorization header.
 */
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

public static class HttpRequestHelper
{
    private const string AuthorizationHeader = "Authorization";

    public static readonly (string LoginHeaderName, string PasswordHeaderName) BasicAuthentication = new(AuthorizationHeader, AuthorizationHeader);

    public static (string? Login, string? Password) GetAuthenticationData(this HttpRequest request, (string LoginHeaderName, string PasswordHeaderName) customHeaders)
    {
        // Any header pair other than the Authorization/Authorization default reads each value raw
        // from its header; a missing header yields null.
        if (customHeaders.LoginHeaderName != BasicAuthentication.LoginHeaderName ||
            customHeaders.PasswordHeaderName != BasicAuthentication.PasswordHeaderName)
        {
            var login = request.Headers[customHeaders.LoginHeaderName].FirstOrDefault();
            var password = request.Headers[customHeaders.PasswordHeaderName].FirstOrDefault();
            return (login, password);
        }
        var authorizationHeader = request.Headers[AuthorizationHeader];
        return GetBasicAuthentication(authorizationHeader);
    }
    private static (string? Login, string? Password) GetBasicAuthentication(string? header)
    {
        // The scheme match ignores case; every failure path returns a null login with an empty
        // password, and callers treat the null login as unauthenticated.
        if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return (null, string.Empty);
        }

        try
        {
            var credentialString = Convert.FromBase64String(header["Basic ".Length..]);
            var decoded = System.Text.Encoding.UTF8.GetString(credentialString) ?? string.Empty;
            // Splits at the first colon only, so a decoded "user1:pw:x" gives login "user1" and
            // password "pw:x".
            var separatorIndex = decoded.IndexOf(':');

            if (separatorIndex < 0)
            {
                return (null, string.Empty);
            }

            var login = decoded.Substring(0, separatorIndex)!;
            var password = decoded[(separatorIndex + 1)..]!;

            return (login, password);
        }
        catch (FormatException)
        {
            return (null, string.Empty);
        }
    }
}
