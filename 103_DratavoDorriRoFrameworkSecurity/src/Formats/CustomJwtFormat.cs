using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Authentication;
using Microsoft.IdentityModel.Tokens;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Models;
using Unity;

namespace Dratavo.DorriRo.Framework.Security.Formats
{
    /// <summary>
    ///     Custom JWT schema similar to OWIN security and based on the OWIN format
    /// </summary>
    public class CustomJwtFormat : ISecureDataFormat<AuthenticationTicket>
    {
        /// <summary>
        ///     Property key for authentication ticket properties for audience
        /// </summary>
        public const string AudiencePropertyKey = "audience";

        /// <summary>
        /// One logger shared by every instance; TraceBegin and TraceEnd bracket the protect and
        /// validate paths.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CustomJwtFormat));

        /// <summary>
        /// The audience is resolved by the "DefaultApiClient" registration name, so a different
        /// client needs its own registration rather than a different parameter.
        /// </summary>
        public CustomJwtFormat([Dependency("DefaultApiClient")] JwtAudience oauthAudience,
            IEncryptionManager encryptionManager)
        {
            OAuthConfig = oauthAudience;

            // The same symmetric key signs in Protect and verifies in ValidateToken, so tokens
            // issued under one key fail validation after the key changes.
            var secret = encryptionManager.GetTokenKey();
            // HMAC-SHA512 with a symmetric key means any holder of this key can both issue and
            // validate tokens.
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(secret),
                SecurityAlgorithms.HmacSha512,
                SecurityAlgorithms.Sha512Digest);
        }

        private JwtAudience OAuthConfig { get; }
        private SigningCredentials SigningCredentials { get; }

        /// <summary>
        ///     Generate a secure JWT secret key in Base64
        /// </summary>
        /// <returns>Base64 encoded secret key <see cref="string" />.</returns>
        public static string GenerateBase64Secret()
        {
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                // 32 random bytes give a 256-bit key, which is URL-safe Base64 encoded for storage
                // in configuration.
                var secretByteArray = new byte[32]; //256 bits
                rng.GetBytes(secretByteArray);
                return Base64Encoder.UrlEncode(secretByteArray);
            }
        }

        /// <summary>
        ///     Protects the specified authentication ticket/claims
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.ArgumentNullException">Data argument is null</exception>
        /// <exception cref="System.ArgumentException">Properties dictionary does not include audience</exception>
        public virtual string Protect(AuthenticationTicket data)
        {
            Logger.TraceBegin();

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The audience must be supplied in the ticket properties; a missing, empty or
            // whitespace value is rejected before any token is built.
            var audienceId = data.Properties.Items.TryGetValue(AudiencePropertyKey, out var audiencePropertyValue)
                ? audiencePropertyValue
                : null;

            if (string.IsNullOrWhiteSpace(audienceId))
            {
                throw new ArgumentException("Properties dictionary does not include audience", nameof(data));
            }

            if (OAuthConfig == null)
            {
                throw new InvalidOperationException(
                    "JWT Audience Config is required to operate");
            }

            Logger.Debug("Verified that Audience ID (Client ID) is present");

            var issued = data.Properties.IssuedUtc;
            var expires = data.Properties.ExpiresUtc;
            // Issued and expiry times are converted to UTC DateTime; when absent they stay null
            // and the token carries no nbf or exp claim.
            DateTime? utcIssued = issued != null ? new DateTime?(issued.Value.UtcDateTime) : null;
            DateTime? utcExpires = expires != null ? new DateTime?(expires.Value.UtcDateTime) : null;

            // All principal claims are copied into the token payload, so anything on the principal
            // becomes readable by whoever holds the token.
            var token = new JwtSecurityToken(OAuthConfig.Issuer, audienceId, data.Principal.Claims, utcIssued, utcExpires,
                SigningCredentials);

            Logger.Debug("Created JSON Web Token (JWT) Security Token");

            var handler = new JwtSecurityTokenHandler();


            var jwt = handler.WriteToken(token);

            Logger.TraceEnd();

            return jwt;
        }

        /// <summary>
        ///     Protects the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="purpose">The purpose (not used)</param>
        /// <returns>System.String.</returns>
        public string Protect(AuthenticationTicket data, string purpose)
        {
            return Protect(data);
        }

        /// <summary>
        ///     Unprotects the specified protected text.
        /// </summary>
        /// <param name="protectedText">The protected text.</param>
        /// <returns>
        ///     Returns a <see cref="AuthenticationTicket" />
        /// </returns>
        public virtual AuthenticationTicket Unprotect(string protectedText)
        {
            return Unprotect(protectedText, true);
        }

        /// <summary>
        ///     Unprotects the specified protected text.
        /// </summary>
        /// <param name="protectedText">The protected text.</param>
        /// <param name="purpose">The purpose, not used.</param>
        /// <returns>
        ///     Returns a <see cref="AuthenticationTicket" />
        /// </returns>
        public AuthenticationTicket Unprotect(string protectedText, string purpose)
        {
            // The purpose argument is ignored and lifetime is always validated.
            return Unprotect(protectedText, true);
        }

        /// <summary>
        ///     Unprotects the specified protected text.
        /// </summary>
        /// <param name="protectedText">The protected text.</param>
        /// <param name="validateLifetime">if set to <c>true</c> [validate lifetime].</param>
        /// <returns>
        ///     Returns a <see cref="AuthenticationTicket" />
        /// </returns>
        public virtual AuthenticationTicket Unprotect(string protectedText, bool validateLifetime)
        {
            Logger.TraceBegin();

            var principal = ValidateToken(protectedText, validateLifetime);

            // The rebuilt ticket always names the configured client as audience, since validation
            // has already required the token to match it.
            var audienceProperty = new Dictionary<string, string> {[AudiencePropertyKey] = OAuthConfig.ClientId};

            AuthenticationProperties properties = new AuthenticationProperties(audienceProperty);
            // The cast relies on the handler returning a ClaimsPrincipal; "Bearer" becomes the
            // ticket's authentication scheme.
            var ticket = new AuthenticationTicket((ClaimsPrincipal)principal, properties, "Bearer");

            Logger.TraceEnd();

            return ticket;
        }

        /// <summary>
        ///     Validates the specified authentication ticket
        /// </summary>
        /// <param name="protectedText">The protected text.</param>
        /// <param name="validateLifetime">if set to <c>true</c> [validate lifetime].</param>
        /// <returns>Validated ClaimsPrincipal</returns>
        /// <exception cref="System.ArgumentNullException">UserToken is null or empty</exception>
        /// <exception cref="System.InvalidOperationException">JWT Audience Config is required to operate</exception>
        public virtual IPrincipal ValidateToken(string protectedText, bool validateLifetime)
        {
            Logger.TraceBegin();

            // Null and empty input both raise ArgumentNullException before any parsing.
            if (protectedText.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(protectedText));
            }

            if (OAuthConfig == null)
            {
                throw new InvalidOperationException(
                    "JWT Audience Config is required to operate");
            }

            var validationParameters = new TokenValidationParameters
            {
                ValidAudience = OAuthConfig.ClientId,
                ValidIssuer = OAuthConfig.Issuer,
                IssuerSigningKey = SigningCredentials.Key,
                ValidateLifetime = validateLifetime,
                ClockSkew = TimeSpan.Zero
            };

            var handler = new JwtSecurityTokenHandler();

            try
            {
                var principal = handler.ValidateToken(protectedText, validationParameters, out _);
                Logger.TraceEnd();
                return principal;
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException(Replace(e, protectedText));
            }
            catch (SecurityTokenExpiredException e)
            {
                throw new ArgumentException(Replace(e, protectedText));
            }
            catch (SecurityTokenSignatureKeyNotFoundException e)
            {
                throw new SecurityTokenSignatureKeyNotFoundException(Replace(e, protectedText));
            }
            catch (SecurityTokenException e)
            {
                throw new SecurityTokenException(Replace(e, protectedText));
            }
        }

        /// <summary>
        /// Every occurrence of the token in the full exception text, including inner exceptions, is
        /// replaced; an empty text never reaches here because ValidateToken rejects it.
        /// </summary>
        private static string Replace(Exception exception, string text)
        {
            return exception.ToString().Replace(text, "<protectedText>");
        }
    }
}
