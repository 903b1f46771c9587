using System;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    /// <summary>
    /// An RSA key read from its XML form. An empty key is accepted: every operation on it then fails,
    /// so nothing signs or verifies against it.
    /// </summary>
    public class RsaKey : IRsaKey
    {
        private readonly bool _isPublic;

        private RsaKey(RSA key, bool isPublic)
        {
            AsymmetricKey = key;
            _isPublic = isPublic;
        }

        public RSA AsymmetricKey { get; private set; }

        /// <summary>
        /// Creates the key from its XML form; a public key can only verify and encrypt.
        /// </summary>
        public static IRsaKey CreateKey(string keyXml, bool isPublic)
        {
            if (string.IsNullOrWhiteSpace(keyXml))
            {
                return new RsaKey(null, isPublic);
            }

            var rsa = RSA.Create();
            rsa.FromXmlString(keyXml);
            return new RsaKey(rsa, isPublic);
        }

        public int GetMaxPayloadLength()
        {
            // OAEP with SHA-1 pads by 2 * 20 + 2 bytes.
            return AsymmetricKey == null ? 0 : AsymmetricKey.KeySize / 8 - 42;
        }

        public bool TrySign64(string payload, bool useSha256, out string signature)
        {
            return TryRun(() => Convert.ToBase64String(AsymmetricKey.SignData(Encoding.UTF8.GetBytes(payload),
                useSha256 ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1)), out signature);
        }

        public bool TryVerifySigning64(string payload, string signature, out bool verificationResult)
        {
            verificationResult = false;
            if (AsymmetricKey == null)
            {
                return false;
            }

            try
            {
                var data = Encoding.UTF8.GetBytes(payload);
                var signed = Convert.FromBase64String(signature);
                verificationResult = AsymmetricKey.VerifyData(data, signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                                     || AsymmetricKey.VerifyData(data, signed, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                return true;
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        public bool TryEncrypt64(string payload, out string result)
        {
            return TryRun(() => EncryptString(payload), out result);
        }

        public bool TryDecrypt64(string payload, out string result)
        {
            return TryRun(() => DecryptString(payload), out result);
        }

        public bool TryEncryptLongPayload(string payload, out string result)
        {
            return TryRun(() =>
            {
                var data = Encoding.UTF8.GetBytes(payload);
                var blockSize = GetMaxPayloadLength();
                var output = new StringBuilder();
                for (var offset = 0; offset < data.Length; offset += blockSize)
                {
                    var block = data.AsSpan(offset, Math.Min(blockSize, data.Length - offset)).ToArray();
                    output.Append(Convert.ToBase64String(EncryptArray(block))).Append('|');
                }

                return output.ToString().TrimEnd('|');
            }, out result);
        }

        public bool TryDecryptLongPayload(string payload, out string result)
        {
            return TryRun(() =>
            {
                var output = new System.Collections.Generic.List<byte>();
                foreach (var block in payload.Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    output.AddRange(DecryptArray(Convert.FromBase64String(block)));
                }

                return Encoding.UTF8.GetString(output.ToArray());
            }, out result);
        }

        public byte[] EncryptArray(byte[] plainText)
        {
            return Key.Encrypt(plainText, RSAEncryptionPadding.OaepSHA1);
        }

        public byte[] DecryptArray(byte[] cipherText)
        {
            return Key.Decrypt(cipherText, RSAEncryptionPadding.OaepSHA1);
        }

        public string EncryptString(string plainText)
        {
            return Convert.ToBase64String(EncryptArray(Encoding.UTF8.GetBytes(plainText)));
        }

        public string DecryptString(string cipherText)
        {
            return Encoding.UTF8.GetString(DecryptArray(Convert.FromBase64String(cipherText)));
        }

        public byte[] GetPublicKey()
        {
            return Key.ExportRSAPublicKey();
        }

        public string GetPublicKeyAsBase64String()
        {
            return Convert.ToBase64String(GetPublicKey());
        }

        public void Regenerate()
        {
            if (_isPublic)
            {
                throw new InvalidOperationException("A public key cannot be regenerated.");
            }

            AsymmetricKey = RSA.Create(Key.KeySize);
        }

        private RSA Key => AsymmetricKey ?? throw new CryptographicException("The RSA key is empty.");

        private static bool TryRun(Func<string> operation, out string result)
        {
            try
            {
                result = operation();
                return true;
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentException)
            {
                result = null;
                return false;
            }
        }
    }
}
