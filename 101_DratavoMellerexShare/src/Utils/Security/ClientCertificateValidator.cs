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
                if ((certificate!.Subject == certificate.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
                {
                    // Self-signed certificates with an untrusted root are valid.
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
            // untrusted root errors for self-signed certificates, so return true.
            return true;
        }
        else
        {
            // In all other cases, return false.
            return false;
        }
    }
}
