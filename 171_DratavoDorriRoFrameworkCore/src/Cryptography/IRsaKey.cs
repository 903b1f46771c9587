using System.Security.Cryptography;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents the RSA key which is used throughout the system for encryption and decryption.
    /// </summary>
    public interface IRsaKey
    {
        /// <summary>
        /// Gets the asymmetric key.
        /// </summary>
        RSA AsymmetricKey { get; }

        /// <summary>
        /// Gets the maximum length of the payload that can be passed to encryption (Not measured in bytes).
        /// </summary>
        int GetMaxPayloadLength();

        /// <summary>
        /// Tries to sign the specified payload with the RSA key and returns resulting signature as base 64 string (as <paramref name="signature"/>).
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="useSha256">Use SHA256 algorithm if flag <c>true</c>, otherwise - SHA1</param>
        /// <param name="signature">Resulting signature as base 64 string.</param>
        /// <returns><c>true</c> if signature successfully generated</returns>
        bool TrySign64(string payload, bool useSha256, out string signature);

        /// <summary>
        /// Tries to verify a digital signature of the specified payload with the RSA key (as <paramref name="verificationResult"/>).
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="signature">The signature.</param>
        /// <param name="verificationResult">if set to <c>true</c> [verification result].</param>
        /// <returns><c>true</c> if verification executed without errors.</returns>
        bool TryVerifySigning64(string payload, string signature, out bool verificationResult);

        /// <summary>
        /// Tries to encrypt the specified payload with the RSA key.
        /// Result as base 64 string (as <paramref name="result"/>).
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if encryption executed without errors.</returns>
        bool TryEncrypt64(string payload, out string result);

        /// <summary>
        /// Tries to decrypt the specified payload with the RSA key.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if decryption executed without errors.</returns>
        bool TryDecrypt64(string payload, out string result);

        /// <summary>
        /// Tries to encrypt the specified payload with the RSA key using RSA keys manager.
        /// Result as base 64 string (as <paramref name="result"/>).
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if encryption executed without errors.</returns>
        bool TryEncryptLongPayload(string payload, out string result);

        /// <summary>
        /// Tries to decrypt the specified payload with the RSA key using RSA keys manager.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if decryption executed without errors.</returns>
        bool TryDecryptLongPayload(string payload, out string result);

        /// <summary>
        /// Encrypts the array.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns>Encrypted array.</returns>
        byte[] EncryptArray(byte[] plainText);

        /// <summary>
        /// Decrypts the array.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <returns>Decrypted array.</returns>
        byte[] DecryptArray(byte[] cipherText);

        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <param name="plainText">The plain text.</param>
        /// <returns>Encrypted string in base 64.</returns>
        string EncryptString(string plainText);

        /// <summary>
        /// Decrypts the string in base 64.
        /// </summary>
        /// <param name="cipherText">The cipher text in base 64.</param>
        /// <returns>Decrypted string.</returns>
        string DecryptString(string cipherText);

        /// <summary>
        /// Gets the public key as array.
        /// </summary>
        /// <value>
        /// The public key as array.
        /// </value>
        byte[] GetPublicKey();

        /// <summary>
        /// Gets the public key as a base64 string.
        /// </summary>
        /// <value>
        /// The public key as a base64 string.
        /// </value>
        string GetPublicKeyAsBase64String();

        /// <summary>
        /// Regenerates this instance.
        /// </summary>
        void Regenerate();
    }
}
