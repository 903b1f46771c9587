/*
 * Hosts the TLS COMM server that other XDS instances connect to, and runs an XdsStatusService that
 * refreshes tracer settings alongside it. Start finds the certificate, clears the shared
 * CommConnectionContext and installs a queue check that refuses unencrypted links. It then applies
 * queue, pulse and debug settings from the config and listens on the configured port. Stop ends
 * the status loop without waiting for it, then stops and disposes the server.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;

using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public class CommServer : ICommServer
    {
        private readonly CommTracerSettingsManager _tracerSettingsManager;
        private readonly XdsStatusService _xdsStatusService;

        public Server Server
        {
            get;
        }

        public event EventHandler<IConnection> OnConnectionClosed;

        /// <summary>
        /// Server is created once here; the property has no setter, so Start and Stop always act on
        /// this same instance.
        /// </summary>
        public CommServer(CommTracerSettingsManager tracerSettingsManager)
        {
            Server = new Server(false);
            _tracerSettingsManager = tracerSettingsManager ?? throw new ArgumentNullException(nameof(tracerSettingsManager));
            _xdsStatusService = new XdsStatusService(_tracerSettingsManager);

        }

        public void Start(CommServerConfig config)
        {
            // Lookup is by thumbprint first and falls back to the fixed subject name when no
            // certificate matches the thumbprint.
            var cert = FindCertificate(config.CertificateThumbprint, "DRATAVO DorriRo Server");
            if (cert == null)
            {
                throw new CryptographicException("Failed to load certificate for XDS COMM server");
            }

            // Contexts left from an earlier run are dropped before new connections can arrive.
            CommConnectionContext.Clear();

            Server.Protocol.Queue.Metrics.Enabled = false;
            // Runs for each queued message and throws for a link that is connected but not
            // encrypted, so plain-text traffic is refused on top of the Ssl setting below.
            Server.Protocol.Queue.Preprocessor += message =>
            {
                if (!message.Connection.DataLink.IsEncrypted && message.Connection.DataLink.IsConnected)
                {
                    throw new CryptographicException("Connection is not secure");
                }
            };
            Server.Configuration.Ssl = true;
            Server.Configuration.LocalCertificate = cert;
            Server.Configuration.RequireClientCertificate = false;

            Server.Protocol.Queue.MinThreads = config.QueueMinThreads;
            Server.Protocol.Queue.MaxThreads = config.QueueMaxThreads;
            Server.Protocol.Queue.MaxBurstThreads = config.QueueMaxBurstThreads;

            Server.Protocol.PulseInterval = config.PulseInterval;

            Server.Protocol.DebugHandler = _tracerSettingsManager.DebugHandler;

            // The delegate is added as it stands now, so handlers subscribed to
            // CommServer.OnConnectionClosed after Start are not passed to the protocol; if none
            // are subscribed, nothing is added.
            Server.Protocol.OnConnectionClosed += OnConnectionClosed;
            Server.Start(config.Port);

            _xdsStatusService.Start();
        }

        public void Stop()
        {
            // The returned task is discarded, so Stop does not wait for the status loop to finish
            // before the server is stopped.
            _ = _xdsStatusService.StopAsync();

            if (Server != null)
            {
                Server.Stop();
                Server.Dispose();
            }
        }

        /// <summary>
        /// Searches the local machine store read-only and accepts only certificates that pass chain
        /// validation. The first match wins, or null if both the thumbprint search and any subject
        /// search come back empty.
        /// </summary>
        private static X509Certificate2 FindCertificate(string thumbprint, string subject = null)
        {
            using var store = new X509Store(StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            var col = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
            if (col.Count == 0 && !string.IsNullOrEmpty(subject))
            {
                col = store.Certificates.Find(X509FindType.FindBySubjectName, subject, true);
            }

            return col.Count == 0 ? null : col[0];
        }
    }
}
