/*
 * Encrypts and decrypts with AES-256 in CBC mode with PKCS7 padding, using one fixed 32-byte key
 * and a new random IV for every call. The IV is written in front of the ciphertext, so each result
 * carries what is needed to decrypt it. The string methods wrap the byte methods: UTF-8 encode,
 * encrypt, then Base64 behind a fixed prefix, and decryption reverses those steps. The shared Aes
 * instance only holds the key and settings, because each call builds its own encryptor or
 * decryptor with an explicit IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// Implements symmetric encryption using specified key
    /// </summary>
    public class EncryptionKey : IEncryptionKey
    {
        /// <summary>
        /// The constructor rejects any other length, and GenerateRandomKey produces exactly this
        /// many bytes.
        /// </summary>
        private const int KeyLength = 32; // 256-bit key

        private const int EncryptionKeySize = 256;

        /// <summary>
        /// Marks strings made by Encrypt, and IsEncrypted and Decrypt test only for this prefix.
        /// </summary>
        private const string EncryptedStringPrefix = "$4$";

        private readonly Aes _aes;

        /// <summary>
        /// Generates random new encryption key
        /// </summary>
        /// <returns>New encryption key</returns>
        public static IEncryptionKey GenerateRandomKey()
        {
            byte[] randomKeyBytes = new byte[KeyLength];
            // Fills all 32 bytes from the cryptographic random generator, so every call yields an
            // independent key.
            RandomNumberGenerator.Create().GetBytes(randomKeyBytes);

            return new EncryptionKey(randomKeyBytes);
        }

        /// <summary>
        /// Creates encryption key
        /// </summary>
        /// <param name="keyData">Binary key data</param>
        public EncryptionKey(byte[] keyData)
        {
            if (keyData == null)
            {
                throw new ArgumentNullException(nameof(keyData));
            }

            // Only exactly 32 bytes pass, so a 16- or 24-byte array fails here instead of silently
            // giving AES-128 or AES-192.
            if (keyData.Length != KeyLength)
            {
                throw new CryptographicException("Incorrect key size");
            }

            _aes = Aes.Create();
            _aes.KeySize = EncryptionKeySize;
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.PKCS7;
            // ToArray makes a copy, so later changes to the caller's array don't alter this key.
            _aes.Key = keyData.ToArray();
        }

        /// <summary>
        /// Checks if string is encrypted with this key
        /// </summary>
        /// <param name="cipherText">String to test</param>
        /// <returns>True if is encrypted</returns>
        public bool IsEncrypted(string cipherText)
        {
            // Only the prefix is checked, so a string can pass here and still fail in Decrypt if
            // the rest is not valid Base64 or was made with another key.
            return !string.IsNullOrEmpty(cipherText) && cipherText.StartsWith(EncryptedStringPrefix);
        }

        /// <summary>
        /// Encrypts plain text string
        /// </summary>
        /// <param name="plainText">String to encrypt</param>
        /// <returns></returns>
        public string Encrypt(string plainText)
        {
            byte[] textBytes = Encoding.UTF8.GetBytes(plainText);
            byte[] encryptedBytes = Encrypt(textBytes);

            // Example: a 5-byte text gives 16 IV bytes plus one 16-byte padded block, 32 bytes,
            // which is 44 Base64 characters, so the result is 47 characters with the prefix.
            return EncryptedStringPrefix + Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// Decrypts cipher text string
        /// </summary>
        /// <param name="cipherText">String to decrypt</param>
        /// <returns>Decrypted string</returns>
        public string Decrypt(string cipherText)
        {
            if (!IsEncrypted(cipherText))
            {
                throw new CryptographicException("Unrecognized cipher text format");
            }

            // The prefix is cut off before Base64 decoding, and malformed Base64 raises a
            // FormatException, not a CryptographicException.
            var cipherBytes = Convert.FromBase64String(cipherText.Substring(EncryptedStringPrefix.Length));
            var decryptedBytes = Decrypt(cipherBytes);

            return Encoding.UTF8.GetString(decryptedBytes);
        }

        /// <summary>
        /// Tries to decrypt string
        /// </summary>
        /// <param name="cipherText">String to decrypt</param>
        /// <param name="plainText">Decrypted text</param>
        /// <returns>True if decryption succeeded, otherwise - false</returns>
        public bool TryDecrypt(string cipherText, out string plainText)
        {
            // Every exception is caught, whether it is a missing prefix, bad Base64 or bad
            // padding, and each one becomes false with a null output.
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
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            // The IV length is taken from the algorithm's block size, 16 bytes for AES, so Decrypt
            // must read the same count back.
            var iv = new byte[_aes.IV.Length];
            RandomNumberGenerator.Create().GetBytes(iv);

            using var memStream = new MemoryStream();
            // Write IV to begin with
            memStream.Write(iv, 0, iv.Length);
            using (var encryptor = _aes.CreateEncryptor(_aes.Key, iv))
            using (var cs = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
            {
                cs.Write(plainText, 0, plainText.Length);
                // Writes the final padded block; without it the last block would be missing from
                // the array returned below. PKCS7 always adds padding, so even empty input yields
                // one 16-byte block.
                cs.FlushFinalBlock();

                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Decrypts cipher text data
        /// </summary>
        /// <param name="cipherText">Data to decrypt</param>
        /// <returns>Decrypted data</returns>
        public byte[] Decrypt(byte[] cipherText)
        {
            if (cipherText == null)
            {
                throw new ArgumentNullException(nameof(cipherText));
            }

            using var memStream = new MemoryStream(cipherText);
            var iv = new byte[_aes.IV.Length];
            // Input shorter than 16 bytes can't hold an IV and is rejected before any decryption.
            if (memStream.Read(iv, 0, iv.Length) < iv.Length)
            {
                throw new CryptographicException("Incorrect cipher text format");
            }

            using (var decryptor = _aes.CreateDecryptor(_aes.Key, iv))
            using (var cs = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
            {
                // The buffer uses the whole input length, which always exceeds the plaintext
                // because it also holds the IV and padding, so one buffer is enough. Example: 32
                // input bytes decrypt to 5 bytes, and the array is trimmed to 5.
                byte[] plainText = new byte[cipherText.Length];

                int pos = 0;
                while (true)
                {
                    // Reads until the stream reports no more data; wrong padding, usually from a
                    // wrong key or damaged data, throws here.
                    int read = cs.Read(plainText, pos, plainText.Length - pos);
                    if (read <= 0)
                    {
                        break;
                    }

                    pos += read;
                }

                if (pos < plainText.Length)
                {
                    var resizedText = new byte[pos];
                    Array.Copy(plainText, resizedText, pos);
                    plainText = resizedText;
                }

                return plainText;
            }
        }
    }
}
