using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Describes system certificate.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SystemCertificate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemCertificate"/> class.
        /// </summary>
        /// <param name="certData">Base64 encoded certificate data.</param>
        /// <param name="keyData">Base64 encoded key data.</param>
        public SystemCertificate(string certData, string keyData)
        {
            CertificateData = certData;
            KeyData = keyData;
        }

        /// <summary>
        /// Gets Base64 encoded certificate data.
        /// </summary>
        public string CertificateData { get; }

        /// <summary>
        /// Gets Base64 encoded key data.
        /// </summary>
        public string KeyData { get; }

        /// <summary>
        /// Decrypts data using legacy 3DES algorithm.
        /// </summary>
        /// <param name="keyData">Encrypted key data.</param>
        /// <returns>Decrypted key data array.</returns>
        /// <remarks>
        /// This algorithm does not comply with MC's security standards. It is only there to avoid the `BC_NotSupported` error if the certificates,
        /// those need to be migrated on MC 9.1 installation, were encrypted with the 3DES algorithm back in the days.
        /// The decrypted data conforms with the `PRIVATEKEYBLOB` format: the first 8 bytes are encoded with the `BLOBHEADER` structure,
        /// the remaining data is in the SDP (Schannel Draft Protocol) format but must be prepended with the 0x02 and 0x00 bytes
        /// the the key can be decrypted using the SDP algorithm later.
        /// The original data blob is just concatenated with the SDP blob instead of passing through the ASN1.0 format. See more discussion
        /// on this topic here: https://stackoverflow.com/a/14230299.
        /// </remarks>
        public static byte[] DecryptWithLegacy3Des(byte[] keyData)
        {
            // The first eight bytes of the input are the blob header; they are copied to the
            // output unchanged and never decrypted.
            const int sdpAlgIdDataKey3Des = 2;

            // The key is derived from an empty password with no salt and one iteration, so the
            // same legacy key comes out on every run.
            using (var keyDerivation = new PasswordDeriveBytes(new byte[0], null))
            {
                keyDerivation.IterationCount = 1;
                using (var tripleDes = TripleDES.Create())
                {
                    tripleDes.Mode = CipherMode.CBC;
                    // The IV is eight zero bytes, which is the 3DES block size; the same constant
                    // also sets the header length.
                    tripleDes.IV = new byte[sdpAlgIdDataKey3Des * 4];
                    tripleDes.Key = keyDerivation.CryptDeriveKey(
                        "TripleDES",
                        "SHA1",
                        rgbIV: tripleDes.IV,
                        keySize: 0);

                    using (CryptoStream decrypt = new CryptoStream(
                        new MemoryStream(keyData, index: sdpAlgIdDataKey3Des * 4, keyData.Length - sdpAlgIdDataKey3Des * 4),
                        tripleDes.CreateDecryptor(),
                        CryptoStreamMode.Read))
                    {
                        // Input stream is longer than the declared length of the decrypted stream so get the current data only before returning the stuff.
                        var decryptedData = new byte[keyData.Length - sdpAlgIdDataKey3Des * 4];
                        // A single Read call may return fewer bytes than the buffer holds, so
                        // reading continues until the stream returns 0.
                        var length = decrypt.ReadAtLeast(decryptedData, decryptedData.Length, throwOnEndOfStream: false);
                        // The result is the header plus the decrypted bytes. For example, a
                        // 40-byte input that decrypts to 24 bytes gives 8 + 24 = 32 bytes.
                        var resultKeyData = new byte[length + sdpAlgIdDataKey3Des * 4];
                        Array.Copy(keyData, resultKeyData, sdpAlgIdDataKey3Des * 4);
                        Array.Copy(decryptedData, 0, resultKeyData, sdpAlgIdDataKey3Des * 4, length);
                        return resultKeyData;
                    }
                }
            }
        }

        /// <summary>
        /// Decrypt data using SPD algorithm with the specified key.
        /// </summary>
        /// <param name="data">Certificate encrypted data.</param>
        /// <param name="key">Certificate encryption key.</param>
        /// <param name="algId">Symmetric algorithm identifier.</param>
        /// <returns>Decrypted data array.</returns>
        public static byte[] DecryptWithSDP(byte[] data, byte[] key, int algId)
        {
            // An unknown algorithm id throws a CryptographicException before the data is read at
            // all.
            using (var algorithm = ResolveSDPDecryptionSymmetricAlgorithm(algId))
            {
                // Layout: byte 1 is the IV length, byte 2 the cipher mode, byte 3 the padding mode,
                // then the IV, then the ciphertext. Byte 0 is not read.
                var iv = data[1];
                var mode = data[2];
                var padding = data[3];

                // For a 52-byte blob with a 16-byte IV, this gives 52 - 4 - 16 = 32 bytes of
                // ciphertext.
                var realDataLength = data.Length - 4 - iv;

                var initVector = new byte[iv];
                var realData = new byte[realDataLength];

                Array.Copy(data, sourceIndex: 4, initVector, destinationIndex: 0, initVector.Length);
                Array.Copy(data, sourceIndex: 4 + initVector.Length, realData, destinationIndex: 0, realDataLength);

                // The mode and padding bytes are cast straight to the CipherMode and PaddingMode
                // enums.
                algorithm.Mode = (CipherMode)mode;
                algorithm.Padding = (PaddingMode)padding;
                algorithm.Key = key;
                algorithm.IV = initVector;

                using (var realDataStream = new MemoryStream(realData))
                using (var cryptoTransform = algorithm.CreateDecryptor(key, initVector))
                using (var cryptoStream = new CryptoStream(realDataStream, cryptoTransform, CryptoStreamMode.Read))
                {
                    var decryptedData = new byte[realData.Length];
                    var read = 0;
                    // Keep reading until the stream returns 0, because a single Read can return only part
                    // of the data.
                    while (true)
                    {
                        var currRead = cryptoStream.Read(decryptedData, read, decryptedData.Length - read);
                        if (currRead <= 0)
                        {
                            break;
                        }

                        read += currRead;
                    }

                    // Padding removal makes the plaintext shorter than the ciphertext, so the buffer is
                    // trimmed to the bytes actually read.
                    if (read < decryptedData.Length)
                    {
                        var resultData = new byte[read];
                        Array.Copy(decryptedData, resultData, read);
                        decryptedData = resultData;
                    }

                    return decryptedData;
                }
            }
        }

        /// <summary>
        /// Resolves the cryptographic algorithm using data key algorithm identifier.
        /// </summary>
        /// <remarks>
        /// This method supports only the algorithms with identifiers 1 and 2. Other algorithms are considered not secure anymore.
        /// </remarks>
        /// <param name="sdpAlgorithm">Data encryption algorithm identifier.</param>
        /// <returns>The <see cref="SymmetricAlgorithm"/>.</returns>
        private static SymmetricAlgorithm ResolveSDPDecryptionSymmetricAlgorithm(int sdpAlgorithm)
        {
            const int sdpAlgIdDataKeyAes = 1;
            const int sdpAlgIdDataKey3Des = 2;

            switch (sdpAlgorithm)
            {
                case sdpAlgIdDataKeyAes:
                    return Aes.Create();
                case sdpAlgIdDataKey3Des:
                    return TripleDES.Create();
                default:
                    throw new CryptographicException($"Unsupported data key algorithm: {sdpAlgorithm}");
            }
        }
    }
}
