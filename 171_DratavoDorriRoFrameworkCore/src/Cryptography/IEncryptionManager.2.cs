namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    using System.Collections.Generic;
    using System.Security.Claims;

	/// <summary>
	/// Abstraction for the MAMS encryption manager.
	/// </summary>
	public interface IEncryptionManager
	{
		/// <summary>
		/// Retrieves the encryption key.
		/// </summary>
		/// <param name="keyName">Encryption key name</param>
		/// <returns>Encryption key.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown when encryption keys are not accessible or cannot be created.</exception>
		IEncryptionKey GetEncryptionKey(EncryptionKeyName keyName);

		/// <summary>
		/// Gets the XDS token signing encryption key
		/// </summary>
		/// <returns>Encryption key</returns>
		byte[] GetTokenKey();

		/// <summary>
		/// Reloads the decryption and encryption keys from the database. Requires that the DorriRo API be restarted.
		/// </summary>
		/// <param name="connectionString">The database connection string for access to the database.</param>
		void ReloadKeysFromDb(string connectionString);

        /// <summary>
        /// Generates the XDS Token with provided Claims.
        /// </summary>
        /// <returns>Encrypted XDS Token.</returns>
        string GenerateXdsToken(IEnumerable<Claim> claims, int durationSec);

        /// <summary>
        /// Generates the XDS Token with provided claim type and value
        /// </summary>
        /// <returns>Encrypted XDS Token.</returns>
        string GenerateXdsToken(string claimType, string claimValue, int durationSec);
    }
}
