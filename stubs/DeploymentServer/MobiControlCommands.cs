// Stand-in for the IMobiControlCommands service of the vendor's deployment server (port 5494), which
// commands the managed devices and is not rebuilt: it answers the registration of DorriRo servers only.
using System;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;

namespace DeploymentServer
{
    public class MobiControlCommands : IMobiControlCommands
    {
        public const string ServerName = "DeploymentServerStandIn";

        public const string ServerVersion = "2026.1.1";

        /// <summary>
        /// Refuses a caller that showed no client certificate, or, with a trusted issuer set, one not
        /// issued by it.
        /// </summary>
        public static void Authorize(ICommConnection connection, X509Certificate2 trustedIssuer)
        {
            var certificate = connection.DataLink.RemoteCertificate;
            if (certificate == null)
            {
                throw new UnauthorizedAccessException("A client certificate is required.");
            }

            if (trustedIssuer != null)
            {
                using var chain = new X509Chain();
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(trustedIssuer);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                if (!chain.Build(certificate as X509Certificate2 ?? new X509Certificate2(certificate)))
                {
                    throw new UnauthorizedAccessException("The client certificate is not issued by the server's authority.");
                }
            }
        }

        public RegisterResponse Register(RegisterRequest request)
        {
            return new RegisterResponse { ServerName = ServerName, ServerVersion = ServerVersion };
        }

        public FileTransferResponse StartFileTransfer(FileTransferRequest request)
        {
            throw new NotSupportedException("The deployment server stand-in transfers no files.");
        }

        public FileTransferStatus CancelFileTransfer(Guid transferId)
        {
            throw new NotSupportedException("The deployment server stand-in transfers no files.");
        }
    }
}
