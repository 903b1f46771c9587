/*
 * Splits a collection of tokens by grant type, and turns a web token response into a token stamped
 * with the current time.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Extensions
{
    public static class McTokenExtensions
    {
        public static IReadOnlyCollection<McToken> GetFullSessionMcTokens(this IReadOnlyCollection<McToken> tokens)
        {
            // Grant types are trimmed and then compared ordinally and case-sensitively, so " code
            // " matches but "Code" does not; ToList fixes the result at call time.
            return tokens.Where(token => token.GrantType.Trim().Equals("password") ||
                       token.GrantType.Trim().Equals("code") ||
                       token.GrantType.Trim().Equals("dratavo_dorriro_token_exchange"))
                   .ToList();
        }

        public static IReadOnlyCollection<McToken> GetRoleBasedTokens(this IReadOnlyCollection<McToken> tokens)
        {
            return tokens.Where(token => token.GrantType.Trim().Equals("urn:dratavo:params:oauth:grant-type:signed-uri-exchange")).ToList();
        }

        public static McToken ToMcToken(this JsonWebTokenResponse response, int connectionId, string deviceId, string grantType)
        {
            // The deviceId is stored as TokenId, and the expiry counts from now in UTC: an
            // ExpiresInSeconds of 3600 gives a one-hour ExpiresIn.
            return new McToken(connectionId, deviceId, response.Token, response.RefreshToken, System.DateTime.UtcNow, System.TimeSpan.FromSeconds(response.ExpiresInSeconds), grantType);
        }
    }
}
