using System.Security.Cryptography;

namespace Dratavo.Cryptography
{
    /// <summary>
    /// Creates asymmetric keys from stored key blobs.
    /// </summary>
    public static class AsymmetricAlgorithmFactory
    {
        /// <summary>
        /// Creates an RSA key from a CryptoAPI key blob, in a provider of the given type (24 is
        /// PROV_RSA_AES), optionally in the machine key store; providers exist only on Windows,
        /// elsewhere the default one is used.
        /// </summary>
        public static AsymmetricAlgorithm CreateRSAServiceProvider(byte[] keyBlob, int providerType, bool useMachineKeyStore)
        {
            var rsa = OperatingSystem.IsWindows()
                ? new RSACryptoServiceProvider(new CspParameters(providerType) { Flags = useMachineKeyStore ? CspProviderFlags.UseMachineKeyStore : CspProviderFlags.NoFlags })
                : new RSACryptoServiceProvider();
            rsa.ImportCspBlob(keyBlob);
            return rsa;
        }
    }
}
