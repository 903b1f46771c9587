/*
 * Validates client authentication for requests that present no secret at all. A request passes
 * only when the parsed secret is of the no-secret type and the client has at least one unexpired
 * shared secret configured. Any other parsed secret type fails with code SV001, and a client with
 * no such secret fails with SV002. Results are returned as already-completed tasks, so no I/O is
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Dratavo.IdentityServer4;
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Validation;

using Microsoft.AspNetCore.Authentication;

using Resources = Dratavo.DorriRo.Service.Account.RestApi.Properties.Resources;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    public class NoSecretValidator : ISecretValidator
    {
        public const string ErrorCodeUnsupportedSecretType = "SV001";
        public const string ErrorCodeSecretsNotConfigured = "SV002";

        private readonly ISystemClock m_systemClock;

        public NoSecretValidator(ISystemClock systemClock)
        {
            m_systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
        }

        public Task<SecretValidationResult> ValidateAsync(IEnumerable<Secret> secrets, ParsedSecret parsedSecret)
        {
            if (secrets == null)
            {
                throw new ArgumentNullException(nameof(secrets));
            }
            if (parsedSecret == null)
            {
                throw new ArgumentNullException(nameof(parsedSecret));
            }

            // The sequence is materialised once so that the Any check below enumerates a fixed
            // array.
            var secretsArray = secrets.ToArray();
            // The no-secret type is routed to ValidateSecretMatches; every other type is routed to
            // ValidateNoSecret, which always fails.
            if (parsedSecret.Type == IdentityServerConstants.ParsedSecretTypes.NoSecret)
            {
                return ValidateSecretMatches(secretsArray);
            }
            return ValidateNoSecret(parsedSecret.Type);
        }

        private static Task<SecretValidationResult> ValidateNoSecret(string type)
        {
            return Task.FromResult(new SecretValidationResult
            {
                Success = false,
                IsError = true,
                Error = ErrorCodeUnsupportedSecretType,
                ErrorDescription = string.Format(CultureInfo.InvariantCulture, Resources.SecretValidator_UnsupportedSecretType, type)
            });
        }

        private Task<SecretValidationResult> ValidateSecretMatches(Secret[] secrets)
        {
            // Only the type and expiry of a configured secret are checked; its value is never
            // compared. Expiry is strict: a secret expiring at 12:00 counts at 11:59 but not at
            // 12:00, while one with no expiration always counts. An empty list fails.
            return secrets.Any(e => e.Type == IdentityServerConstants.SecretTypes.SharedSecret && (!e.Expiration.HasValue || e.Expiration > m_systemClock.UtcNow.DateTime))
                ? Task.FromResult(new SecretValidationResult
                {
                    Success = true,
                    IsError = false
                })
                : Task.FromResult(new SecretValidationResult
                {
                    Success = false,
                    IsError = true,
                    Error = ErrorCodeSecretsNotConfigured,
                    ErrorDescription = string.Format(CultureInfo.InvariantCulture, Resources.SecretValidator_SecretsNotConfigured)
                });
        }
    }
}
