/*
 * Implements the same key interface as EncryptionKey by passing every string and byte call to a
 * configuration crypto provider that each instance creates and initializes once. Unlike
 * EncryptionKey, there is no prefix or length check here, so input rules and errors are the
 * provider's. TryDecrypt turns any failure from the provider into false.
 */
using Dratavo.DorriRo.Framework.ConfigurationCryptoProvider;
using System;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Encryption key that uses context DPAPI encryption for encrypting strings.
    /// </summary>
    public class HostEncryptionKey : IEncryptionKey
    {
        private readonly DratavoConfigurationCryptoProvider _dpapiProvider;

        /// <summary>
        /// Creates host encryption key.
        /// </summary>
        public HostEncryptionKey()
        {
            _dpapiProvider = new DratavoConfigurationCryptoProvider();
            // Runs in the constructor so that every instance is ready before any of its methods is
            // called.
            _dpapiProvider.Initialize();
        }

        /// <summary>
        /// Determines if string has been encrypted by this key
        /// </summary>
        /// <param name="cipherText">String to test</param>
        /// <returns>True, if encrypted, otherwise false.</returns>
        public bool IsEncrypted(string cipherText)
        {
            // Text that the provider recognizes as encrypted but reports as made with a different
            // key counts as not encrypted by this key.
            bool result = _dpapiProvider.IsEncrypted(cipherText, out bool wasEncryptedWithDifferentKey);
            return result && !wasEncryptedWithDifferentKey;
        }

        /// <summary>
        /// Encrypts string with this key
        /// </summary>
        /// <param name="plainText">String to encrypt</param>
        /// <returns>Encrypted string</returns>
        public string Encrypt(string plainText)
        {
            return _dpapiProvider.EncryptString(plainText);
        }

        /// <summary>
        /// Decrypts previously encrypted string
        /// </summary>
        /// <param name="cipherText">Previously encrypted string</param>
        /// <returns>Decrypted string.</returns>
        public string Decrypt(string cipherText)
        {
            return _dpapiProvider.DecryptString(cipherText);
        }

        /// <summary>
        /// Tries to decrypt string
        /// </summary>
        /// <param name="cipherText">String to decrypt</param>
        /// <param name="plainText">Decrypted text</param>
        /// <returns>True if decryption succeeded, otherwise - false</returns>
        public bool TryDecrypt(string cipherText, out string plainText)
        {
            // Every exception from the provider is caught, and the method returns false with a
            // null output.
            try
            {
                plainText = Decrypt(cipherText);
                return true;
            }
            catch
            {
                plainText = null;
                return false;
            }
        }

        /// <summary>
        /// Encrypts plain text data
        /// </summary>
        /// <param name="plainText">Data to encrypt</param>
        /// <returns>Encrypted data</returns>
        public byte[] Encrypt(byte[] plainText)
        {
            // Null input is passed straight through, so what happens then depends on the provider.
            return _dpapiProvider.EncryptArray(plainText);
        }

        /// <summary>
        /// Decrypts cipher text data
        /// </summary>
        /// <param name="cipherText">Data to decrypt</param>
        /// <returns>Decrypted data</returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            return _dpapiProvider.DecryptArray(cipherText);
        }
    }
}
