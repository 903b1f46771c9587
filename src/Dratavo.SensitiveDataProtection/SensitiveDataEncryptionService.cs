using System.Security.Cryptography;

namespace Dratavo.SensitiveDataProtection
{
    /// <summary>
    /// Encrypts with a data key into the blob: algorithm id, IV length, cipher mode, padding mode
    /// (one byte each), then the IV, then the cipher text.
    /// </summary>
    public class SensitiveDataEncryptionService : ISensitiveDataEncryptionService
    {
        private const int HeaderLength = 4;

        public byte[] Encrypt(byte[] data, DataKey key)
        {
            using (var algorithm = CreateAlgorithm(key))
            {
                algorithm.GenerateIV();
                var cipherText = algorithm.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] header = [(byte)key.AlgorithmId, (byte)algorithm.IV.Length, (byte)algorithm.Mode, (byte)algorithm.Padding];
                return [.. header, .. algorithm.IV, .. cipherText];
            }
        }

        public byte[] Decrypt(byte[] data, DataKey key)
        {
            using (var algorithm = CreateAlgorithm(key))
            {
                var cipherTextStart = HeaderLength + data[1];
                algorithm.Mode = (CipherMode)data[2];
                algorithm.Padding = (PaddingMode)data[3];
                algorithm.IV = data[HeaderLength..cipherTextStart];
                return algorithm.CreateDecryptor().TransformFinalBlock(data, cipherTextStart, data.Length - cipherTextStart);
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(DataKey key)
        {
            SymmetricAlgorithm algorithm = key.AlgorithmId switch
            {
                DataKey.AesAlgorithmId => Aes.Create(),
                DataKey.TripleDesAlgorithmId => TripleDES.Create(),
                _ => throw new CryptographicException($"Unsupported data key algorithm: {key.AlgorithmId}")
            };
            algorithm.Key = key.Key;
            return algorithm;
        }
    }
}
