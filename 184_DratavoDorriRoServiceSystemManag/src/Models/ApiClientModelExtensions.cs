/*
 * Converts stored API client records to API models and back, encrypting the client secret on the
 * way to storage and decrypting it on the way out with the same kind of IEncryptionKey. Grant
 * types are stored as an integer and cast to or from the ApiClientGrantTypes enum. Reading
 * tolerates a missing key, but writing requires one.
 */
namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Models
{
    using System;
    using System.Security;
    using Framework.Core;
    using Framework.Core.Cryptography;
    using Framework.Security.Models;
    using SystemManagement.Database.Interface;

    /// <summary>
    /// Extension methods for model to Api models
    /// </summary>
    public static class ApiClientModelExtensions
    {
        /// <summary>
        /// Converts an to <see cref="ApiClientModel"/>.
        /// </summary>
        /// <param name="apiClientData"><see cref="ApiClientData"/> to convert.</param>
        /// <param name="encryptionKey"><see cref="IEncryptionKey"/> used to decrypt client secret</param>
        /// <returns><see cref="ApiClientModel"/>.</returns>
        public static ApiClientModel ToModel(this ApiClientData apiClientData, IEncryptionKey encryptionKey)
        {
            if (apiClientData == null)
            {
                throw new ArgumentNullException(nameof(apiClientData));
            }

            // Stays null when the stored secret is null or empty, or when no key is passed, so the
            // model then carries no secret.
            var decryptedClientSecret = (string)null;

            if (!apiClientData.ClientSecret.IsNullOrEmpty() && encryptionKey != null)
            {
                // A stored secret that fails to decrypt throws a SecurityException instead of
                // returning a model without a secret.
                if (!encryptionKey.TryDecrypt(apiClientData.ClientSecret, out decryptedClientSecret))
                {
                    throw new SecurityException("Failed to decrypt the client secret");
                }
            }

            // The enum cast does no range check, so a stored integer with no matching named value
            // passes through unchanged.
            return new ApiClientModel(apiClientData.Name, apiClientData.ClientId, decryptedClientSecret, apiClientData.RedirectUri, apiClientData.IsDefault, apiClientData.RequireClientSecret, (ApiClientGrantTypes)apiClientData.AllowedGrantTypes);
        }

        /// <summary>
        /// Converts an to <see cref="ApiClientData"/>.
        /// </summary>
        /// <param name="apiClientModel"><see cref="ApiClientModel"/> to convert.</param>
        /// <param name="encryptionKey"><see cref="IEncryptionKey"/> used to encrypt client secret</param>
        /// <returns><see cref="ApiClientData"/>.</returns>
        public static ApiClientData ToData(this ApiClientModel apiClientModel, IEncryptionKey encryptionKey)
        {
            if (apiClientModel == null)
            {
                throw new ArgumentNullException(nameof(apiClientModel));
            }

            // Unlike ToModel, a key is mandatory here, even when the model has no secret to
            // encrypt.
            if (encryptionKey == null)
            {
                throw new ArgumentNullException(nameof(encryptionKey));
            }

            var encryptedClientSecret = (string)null;
            // A null or empty secret is stored as null, so an empty string does not come back as
            // an empty string after a round trip.
            if (!apiClientModel.ClientSecret.IsNullOrEmpty())
            {
                encryptedClientSecret = encryptionKey.Encrypt(apiClientModel.ClientSecret);
            }

            // AllowedGrantTypes goes back to its integer form, mirroring the cast in ToModel.
            return new ApiClientData
            {
                Name = apiClientModel.Name,
                ClientId = apiClientModel.ClientId,
                ClientSecret = encryptedClientSecret,
                RedirectUri = apiClientModel.RedirectUri,
                IsDefault = apiClientModel.IsDefault,
                RequireClientSecret = apiClientModel.RequireClientSecret,
                AllowedGrantTypes = (int)apiClientModel.AllowedGrantTypes
            };
        }
    }
}
