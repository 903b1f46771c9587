/*
 * Converts MobiControl connection records between their stored form (McConnectionsData) and the
 * in-memory McConnectionModel, and projects the model into a REST API config, a JWT audience and a
 * short info summary. The client secret is decrypted with the supplied IEncryptionKey when reading
 * and encrypted when writing, so only the model holds it in plain text. EnableTorreRel is derived
 * from the stored grant type when reading. When writing, the grant type is rebuilt from
 * EnableTorreRel, but only for non-default connections at or above MinVersionForImplicitFlow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Cryptography;

using log4net;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Converters
{
    public static class McConnectionModelExtensions
    {
        /// <summary>
        /// Connections at or above this server version have their grant type derived from
        /// EnableTorreRel when saved, for example 2024.0.0 or 2024.1.0 but not 2023.9.
        /// </summary>
        private static readonly Version MinVersionForImplicitFlow = new(2024, 0, 0);

        /// <summary>
        /// Used only by ToMobiControlClient, to warn when a connection has no client secret.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(McConnectionModelExtensions));

        /// <summary>
        /// Passes false for every access flag, so the model never gets LocalAccessUrl or
        /// DbPassword.
        /// </summary>
        public static McConnectionModel ToModel(this McConnectionsData mcConnectionData, IEncryptionKey encryptionKey)
        {
            return ToModel(mcConnectionData, encryptionKey, false, false);
        }

        public static IRestApiConfig ToRestApiConfig(this McConnectionModel mcConnectionModel,
            Uri? currentHostUri,
            bool bypassLocalAccessUrl = false)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            // Prefers LocalAccessUrl and falls back to AccessUrl when it is null;
            // bypassLocalAccessUrl forces AccessUrl.
            var accessUrl = bypassLocalAccessUrl ? mcConnectionModel.AccessUrl : mcConnectionModel.LocalAccessUrl ?? mcConnectionModel.AccessUrl;

            var isAbsoluteUrl = new Uri(accessUrl, UriKind.RelativeOrAbsolute).IsAbsoluteUri;

            if (!isAbsoluteUrl && currentHostUri != null)
            {
                accessUrl = new UriBuilder(currentHostUri.Scheme, currentHostUri.Host, currentHostUri.Port, accessUrl).Uri.AbsoluteUri;
            }

            // With no explicit port, Uri gives the scheme default, for example 443 for https.
            var portNumber = new Uri(accessUrl).Port;

            //This is to map a valid RestApiConfig.
            return new RestApiConfigModel
            {
                Name = mcConnectionModel.ConnectionName,
                BaseUri = accessUrl,
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = new List<IEndPointConfig>(),
                IsUntrustedCertificate = true,
                PortNumber = portNumber
            };
        }

        public static McConnectionModel ToModel(this McConnectionsData mcConnectionData, IEncryptionKey encryptionKey, bool isSystemAdmin, bool isInternalCall, bool isLocalCall = false, bool includeDbPassword = false)
        {
            if (mcConnectionData == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionData));
            }

            string? clientSecret = null;
            // An empty secret or a null key leaves StoreClientSecret null instead of failing.
            if (!string.IsNullOrEmpty(mcConnectionData.ClientSecret) && encryptionKey != null)
            {
                // A secret that is present but cannot be decrypted stops the conversion rather
                // than returning a model without a secret.
                if (!encryptionKey.TryDecrypt(mcConnectionData.ClientSecret, out clientSecret))
                {
                    throw new SecurityException(Properties.Resources.MCConnectionModel_FailedDecrypt_Error);
                }
            }

            string? localAccessUrl = null;
            // LocalAccessUrl is copied only when isLocalCall is true; otherwise it is null and
            // ToRestApiConfig falls back to AccessUrl.
            if (isLocalCall)
            {
                localAccessUrl = isInternalCall || isSystemAdmin || isLocalCall ? mcConnectionData.LocalAccessUrl : null;
            }

            // Only a non-default connection whose grant type is exactly this string counts as
            // enabled. The default connection always reads as false.
            var enableTorreRel = !mcConnectionData.IsDefault && mcConnectionData.GrantType == "dratavo_dorriro_token_exchange";
            // An unparsable or empty version string leaves McVersion null, which later makes
            // ToData keep the stored GrantType.
            Version.TryParse(mcConnectionData.McVersion, out var mcVersion);

            var model = new McConnectionModel
            {
                Id = mcConnectionData.Id,
                IsDefault = mcConnectionData.IsDefault,
                ConnectionName = mcConnectionData.ConnectionName,
                AccessUrl = mcConnectionData.AccessUrl,
                LocalAccessUrl = localAccessUrl,
                ClientId = mcConnectionData.ClientId,
                StoreClientSecret = clientSecret,
                RCCertificateData = mcConnectionData.RcCertificateData,
                RCKeyData = mcConnectionData.RcKeyData,
                EnableTorreRel = enableTorreRel,
                GrantType = mcConnectionData.GrantType,
                Issuer = mcConnectionData.Issuer,
                Aliases = mcConnectionData.Aliases,
                McVersion = mcVersion,
                DbServer = mcConnectionData.DbServer,
                DbName = mcConnectionData.DbName,
                DbUser = mcConnectionData.DbUser,
                DbPassword = includeDbPassword ? mcConnectionData.DbPwd : null,
                LicenseStartDate = mcConnectionData.LicenseStartDate,
                LicenseEndDate = mcConnectionData.LicenseEndDate,
                McRegistrationCode = mcConnectionData.McRegistrationCode
            };

            return model;
        }

        public static McConnectionsData ToData(this McConnectionModel mcConnectionModel, IEncryptionKey encryptionKey)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            if (encryptionKey == null)
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            string? clientSecret = null;
            // Only a null secret is skipped, so an empty string is still encrypted and stored.
            if (mcConnectionModel.StoreClientSecret != null)
            {
                clientSecret = encryptionKey.Encrypt(mcConnectionModel.StoreClientSecret);
            }

            // For example, a non-default connection at 2024.1.0 with EnableTorreRel false is saved
            // as "password". The same connection at 2023.9, with no version, or marked default
            // keeps its existing GrantType. A two-part version such as 2024.0 compares below
            // 2024.0.0 because its undefined build part sorts lower.
            var grantType = mcConnectionModel.McVersion != null && mcConnectionModel.McVersion >= MinVersionForImplicitFlow && !mcConnectionModel.IsDefault
                ? mcConnectionModel.EnableTorreRel
                    ? "dratavo_dorriro_token_exchange"
                    : "password"
                : mcConnectionModel.GrantType;

            var model = new McConnectionsData
            {
                Id = mcConnectionModel.Id,
                IsDefault = mcConnectionModel.IsDefault,
                ConnectionName = mcConnectionModel.ConnectionName,
                AccessUrl = mcConnectionModel.AccessUrl,
                LocalAccessUrl = mcConnectionModel.LocalAccessUrl,
                ClientId = mcConnectionModel.ClientId,
                ClientSecret = clientSecret,
                RcCertificateData = mcConnectionModel.RCCertificateData,
                RcKeyData = mcConnectionModel.RCKeyData,
                GrantType = grantType,
                Issuer = mcConnectionModel.Issuer,
                Aliases = mcConnectionModel.Aliases,
                McVersion = mcConnectionModel.McVersion?.ToString(),
                DbServer = mcConnectionModel.DbServer,
                DbName = mcConnectionModel.DbName,
                DbUser = mcConnectionModel.DbUser,
                DbPwd = mcConnectionModel.DbPassword
            };

            return model;
        }

        public static JwtAudience ToMobiControlClient(this McConnectionModel mcConnectionModel, HostModel currentHost, JwtAudience mcClientFromConfiguration)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            if (currentHost == null)
            {
                throw new ArgumentNullException(nameof(currentHost));
            }

            if (mcClientFromConfiguration == null)
            {
                throw new ArgumentNullException(nameof(mcClientFromConfiguration));
            }

            // A missing secret is only logged; the audience is still built with an empty or null
            // secret.
            if (string.IsNullOrEmpty(mcConnectionModel.StoreClientSecret))
            {
                _logger.WarnFormat("MC Connection '{0}' has no client secret value. This is likely due to an error during decryption. A connection to this MC is impossible.", mcConnectionModel.ConnectionName);
            }

            var clientId = mcConnectionModel.ClientId;
            var clientSecretBase64 = mcConnectionModel.StoreClientSecret;

            // For the default connection on a host that overrides the URL, the client credentials
            // come from configuration instead of the stored connection.
            if (currentHost.OverrideValraNixUrl && mcConnectionModel.IsDefault)
            {
                clientId = mcClientFromConfiguration.ClientId;
                clientSecretBase64 = mcClientFromConfiguration.Base64Secret;
            }

            var mcClient = new JwtAudience
            {
                ClientId = clientId,
                Name = mcConnectionModel.ConnectionName,
                Base64Secret = clientSecretBase64,
                GrantType = mcConnectionModel.GrantType,
                Issuer = mcConnectionModel.Issuer
            };
            return mcClient;
        }

        /// <summary>
        /// Carries only identifying fields, with no secrets, database details or local URL.
        /// </summary>
        public static McConnectionInfo ToInfo(this McConnectionModel mcConnectionModel)
        {
            if (mcConnectionModel == null)
            {
                throw new ArgumentNullException(nameof(mcConnectionModel));
            }

            return new McConnectionInfo
            {
                Id = mcConnectionModel.Id,
                ConnectionName = mcConnectionModel.ConnectionName,
                IsDefault = mcConnectionModel.IsDefault,
                AccessUrl = mcConnectionModel.AccessUrl,
                Aliases = mcConnectionModel.Aliases
            };
        }
    }
}
