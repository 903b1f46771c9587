namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Represents the encryption key which is used throughout the system for secret value encryption and decryption
    /// </summary>
    public interface IEncryptionKey
    {
        /// <summary>
        /// Determines whether the specified cipher is encrypted.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <returns>True if the cipher is encrypted, False otherwise</returns>
        bool IsEncrypted(string cipherText);

        /// <summary>
        /// Encrypts the given plain text and produces a string representing encrypted text.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns>Base 64 encrypted string.</returns>
        string Encrypt(string plainText);

        /// <summary>
        /// Decrypts the given cipher text and produces a string representing decrypted text.
        /// Throws <see cref="FormatException"/> if the input is not a valid Base64 encoded string.
        /// </summary>
        /// <param name="cipherText">The encrypted cipher in Base64.</param>
        /// <returns>Decrypted text.</returns>
        /// <exception cref="FormatException">If the input is not a valid Base64 encoded string.</exception>
        string Decrypt(string cipherText);

        /// <summary>
        /// Decrypts the specified cipherText. If it fails to decrypt, output value plainText is set to input cipherText.
        /// </summary>
        /// <param name="cipherText">The cipher text.</param>
        /// <param name="plainText">The plain text out parameter.</param>
        /// <returns>True if value is decrypted, False if decryption fails.</returns>
        bool TryDecrypt(string cipherText, out string plainText);

        /// <summary>
        /// Encrypts the given plain text and produces a byte array representing encrypted text.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns>Encrypted byte array.</returns>
        byte[] Encrypt(byte[] plainText);

        /// <summary>
        /// Decrypts the specified cipherText.
        /// </summary>
        /// <param name="cipherText">Encrypted byte array.</param>
        /// <returns>Decrypted plain text.</returns>
        byte[] Decrypt(byte[] cipherText);
    }
}
