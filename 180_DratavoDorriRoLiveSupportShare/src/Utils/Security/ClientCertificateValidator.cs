using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Security;

    public static class ClientCertificateValidator
    {
        public static bool ValidateCertificate(object sender, 
            X509Certificate certificate, 
            X509Chain chain, 
            SslPolicyErrors sslPolicyErrors)
        {
            // If there are no errors, the certificate is valid.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // Check if the errors are ONLY about the chain (common for self-signed)
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors 
                && chain != null 
                && chain.ChainStatus != null
                )
            {
                // Every chain status must be clean, apart from an untrusted root on a self-signed certificate
                // that is present in the trusted people store.
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    // An untrusted root is only tolerated for an explicitly trusted self-signed certificate; any other status is a real problem.
                    if (certificate.Subject == certificate.Issuer && 
                        status.Status == X509ChainStatusFlags.UntrustedRoot &&
                        IsTrustedPeer(certificate)) continue;
                    if (status.Status != X509ChainStatusFlags.NoError)
                        return false;
                }
                return true;
            }

            // If we get here, there's a hostname mismatch or other policy error we want to fail on.
            return false;
        }

        private static bool IsTrustedPeer(X509Certificate certificate)
        {
            using var cert2 = new X509Certificate2(certificate);
            using var store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Find(X509FindType.FindByThumbprint, cert2.Thumbprint, false).Count > 0;
        }
    }
