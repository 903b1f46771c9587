// Stand-in for the vendor's deployment server at port 5494, which is not rebuilt: a deployment
// server core (part 159) on a loopback port, with a self-signed TLS certificate, that asks for
// client certificates and serves IMobiControlCommands.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Server = Dratavo.MobiControl.DeploymentServer.Server;

namespace DeploymentServer
{
    public sealed class DeploymentServerStandIn : IDisposable
    {
        private readonly Server _server = new Server();

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given port.
        /// </summary>
        /// <param name="port">The port to listen on.</param>
        /// <param name="trustedIssuer">The authority that must have issued the client certificates; null takes any.</param>
        public DeploymentServerStandIn(int port, X509Certificate2 trustedIssuer = null)
        {
            ServiceChannelFactory.RegisterService<IMobiControlCommands>(new MobiControlCommands(), false, connection => MobiControlCommands.Authorize(connection, trustedIssuer));
            _server.Configuration.LocalCertificate = CreateServerCertificate();
            // Tunnel starts are answered by the stand-in; in-order processing keeps tunnel data in order.
            MessageFactory.Register<TunnellingStandInMsg>();
            _server.Protocol.Queue.UseSynchronizationContext = true;
            _server.Protocol.Start();
            _server.Start(new[] { new IPEndPoint(IPAddress.Loopback, port) });
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static X509Certificate2 CreateServerCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
