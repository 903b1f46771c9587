using System.Collections.Generic;
using System.Security.Claims;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents a factory interface for accessing encryption keys.
    /// </summary>
    public interface IEncryptionManager
    {
        /// <summary>
        /// Gets encryption key with specified name.
        /// </summary>
        /// <param name="keyName">Name of encryption key.</param>
        /// <returns>Encryption key object.</returns>
        IEncryptionKey GetEncryptionKey(EncryptionKeyName keyName);

        /// <summary>
        /// Gets the token signing key.
        /// </summary>
        /// <returns>Token signing key.</returns>
        byte[] GetTokenKey();

        /// <summary>
        /// Reloads the keys from database.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        void ReloadKeysFromDb(string connectionString);

        /// <summary>
        /// Generates the JWT token with provided claims, issuer and encoded token signing key.
        /// </summary>
        /// <param name="claims">Claims that has to be passed to token object.</param>
        /// <param name="durationSec">Token valid duration (measured in seconds).</param>
        /// <returns>Token like a string.</returns>
        string GenerateXdsToken(IEnumerable<Claim> claims, int durationSec);

        /// <summary>
        /// Generates the JWT token with provided claim type, claim value, issuer and encoded token signing key.
        /// </summary>
        /// <param name="claimType">Claim type that has to be passed to token object.</param>
        /// <param name="claimValue">Claim value that has to be passed to token object.</param>
        /// <param name="durationSec">Token valid duration (measured in seconds).</param>
        /// <returns>Token like a string.</returns>
        string GenerateXdsToken(string claimType, string claimValue, int durationSec);
    }
}
