/*
 * Issues and checks HMAC-SHA256 signed tokens and reads the tenant and data source claims from
 * them. The sign and validate methods each come in three overloads: one uses the shared
 * JwtSigningKey, one builds a symmetric key from the UTF-8 bytes of a text key, and both forward
 * to the one that takes the key itself. GetTokenDetails validates a token before reading its
 * claims, so JwtSigningKey must be set before tokens are read.
 */
using System;
using System.Security.Claims;
using System.Linq;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;


namespace Landanix.Shared
{
    public static class JwtSecurityTokenHelpers
    {
        public static SecurityKey JwtSigningKey { get; set; }
        public static JWTDecodedTokenModel GetTokenDetails(this IHeaderDictionary headers)
        {
            // A missing header gives a null string and so a null result; a header sent more than
            // once is joined with commas into one string.
            return GetTokenDetails((string)headers["x-access-token"]);
        }

        public static JWTDecodedTokenModel GetTokenDetails(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
                return null;

            // ValidateToken throws on a bad signature or an expired token, so only a missing token
            // returns null.
            ValidateJwt(accessToken, out SecurityToken validatedToken);
            var token = (JwtSecurityToken)validatedToken;

            // The first claim of each type wins; a claim missing from the token leaves its
            // property null.
            return new JWTDecodedTokenModel()
            {
                TenantId = token.Claims.FirstOrDefault(c => c.Type == "tenantId")?.Value,
                DataSourceId = token.Claims.FirstOrDefault(c => c.Type == "dataSourceId")?.Value
            };
        }

        public static string JwtSign(JwtPayload payload)
        {

            return JwtSign(JwtSigningKey, payload);
        }
        public static string JwtSign(string key, JwtPayload payload)
        {

            return JwtSign(new SymmetricSecurityKey(UTF8Encoding.UTF8.GetBytes(key)), payload);

        }


        public static string JwtSign(SecurityKey securityKey, JwtPayload payload)
        {
            var token = new JwtSecurityToken(
                 new JwtHeader(new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256)),
                 payload);

            var handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(token);
        }

        public static ClaimsPrincipal ValidateJwt(string token, out SecurityToken validatedToken)
        {
            return ValidateJwt(JwtSigningKey, token, out validatedToken);
        }
        public static ClaimsPrincipal ValidateJwt(string key, string token, out SecurityToken validatedToken)
        {
            return ValidateJwt(new SymmetricSecurityKey(UTF8Encoding.UTF8.GetBytes(key)), token, out validatedToken);
        }
        public static ClaimsPrincipal ValidateJwt(SecurityKey securityKey, string token, out SecurityToken validatedToken)
        {
            var handler = new JwtSecurityTokenHandler();

            // Only the signature, checked against the given key, and the token's lifetime are
            // checked; audience and issuer are accepted as they are.
            var validationParams = new TokenValidationParameters
            {
                ValidateLifetime = true,
                ValidateAudience = false,
                ValidateIssuer = false,
                IssuerSigningKey = securityKey,
            };

            return handler.ValidateToken(token, validationParams, out validatedToken);



        }
    }
}
