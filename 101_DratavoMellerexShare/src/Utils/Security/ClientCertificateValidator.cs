using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Mellerex.Share.Utils.Security;

public static class ClientCertificateValidator // even you can use it in client side: ServicePointManager.ServerCertificateValidationCallback += ClientCertificateValidator.ValidateCertificate; 
{
    public static bool ValidateCertificate(object sender,
        X509Certificate? certificate, X509Chain? chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // No errors! We're good!
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && chain != null && chain.ChainStatus != null)
        {
            foreach (var status in chain.ChainStatus)
            {
                if ((certificate!.Subject == certificate.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot) && IsTrustedPeer(certificate))
                {
                    // Self-signed certificates with an untrusted root are valid when the trusted people store holds them.
                    continue;
                }
                else
                {
                    if (status.Status != X509ChainStatusFlags.NoError)
                    {
                        // If there are any other errors in the certificate chain, the certificate is invalid,
                        // so the method returns false.
                        return false;
                    }
                }
            }

            // When processing reaches this line, the only errors in the certificate chain are 
            // untrusted root errors for trusted self-signed certificates, so return true.
            return true;
        }
        else
        {
            // In all other cases, return false.
            return false;
        }
    }

    private static bool IsTrustedPeer(X509Certificate certificate)
    {
        using var cert2 = new X509Certificate2(certificate);
        using var store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        return store.Certificates.Find(X509FindType.FindByThumbprint, cert2.Thumbprint, false).Count > 0;
    }
}
