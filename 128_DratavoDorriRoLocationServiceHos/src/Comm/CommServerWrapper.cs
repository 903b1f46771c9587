/*
 * Adapts the comm library's deployment server to ICommServer. The wrapper creates and owns the
 * server, and Configure sets it up: SSL, queue thread limits, pulse interval, and the
 * connection-closed and message-preprocessor handlers. Closed connections whose name parses as a
 * client id are reported to the channel manager. Each arriving message is forwarded through
 * MessagePreprocessor. At Debug log level, the library's own logging is routed into the host
 * logger.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

[ExcludeFromCodeCoverage(Justification = "Wrapper around CommServer.")]
public class CommServerWrapper : ICommServer
{
    private readonly ILogger<CommServerWrapper> _logger;
    private readonly Client.Comm.IChannelManager _channelManager;
    /// <summary>
    /// Created with the wrapper; Dispose stops it and then disposes it.
    /// </summary>
    private readonly MobiControl.DeploymentServer.Server _server = new MobiControl.DeploymentServer.Server();

    /// <summary>
    /// Raised for each message the server queue preprocesses, with the server as sender.
    /// </summary>
    public event EventHandler<Message>? MessagePreprocessor;

    public CommServerWrapper(ILogger<CommServerWrapper> logger, Client.Comm.IChannelManager channelManager)
    {
        _logger = logger;
        _channelManager = channelManager;

        // Library logging is redirected only when Debug is enabled, so at other levels it keeps
        // its default writer.
        if (logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug))
        {
            Log.LogWriter = new CommLogger(logger);
            _server.Protocol.DebugLevel = 3;
            MessageProtocolHandler.LogMessageDetails = true;
        }
    }

    /// <summary>
    /// Forwards comm library log entries to the wrapper's logger by mapping each LogType to a
    /// logger level. CommAll and Message both map to Information.
    /// </summary>
    private sealed class CommLogger : ILogWriter
    {
        private readonly Dictionary<LogType, Action<object>> _functions = new Dictionary<LogType, Action<object>>();

        public CommLogger(ILogger<CommServerWrapper> commServerWrapperLogger)
        {
            _functions.Add(LogType.Debug, (message) => commServerWrapperLogger.LogDebug("{Message}", message));
            _functions.Add(LogType.CommAll, (message) => commServerWrapperLogger.LogInformation("{Message}", message));
            _functions.Add(LogType.Message, (message) => commServerWrapperLogger.LogInformation("{Message}", message));
            _functions.Add(LogType.Warning, (message) => commServerWrapperLogger.LogWarning("{Message}", message));
            _functions.Add(LogType.Error, (message) => commServerWrapperLogger.LogError("{Message}", message));
        }

        public void WriteLogEntry(LogType type, string message, DateTime timeStamp, string? categories = null)
        {
            // Log types without an entry are dropped, and the timestamp and categories are not
            // used.
            if (_functions.TryGetValue(type, out var function))
            {
                function(message);
            }
        }
    }

    public void Configure(CommConfiguration configuration)
    {
        var cert = configuration.SslCertificate?.Load(true);
        // SSL is on only when a certificate was actually loaded. A missing certificate leaves SSL
        // off and logs a warning rather than failing.
        _server.Configuration.Ssl = cert is not null;
        if (cert is null)
        {
            _logger.LogWarning("SSL certificate not found for the Comm server. SSL configuration: {@SslCertificate}", configuration.SslCertificate);
        }
        else
        {
            _server.Configuration.LocalCertificate = cert;
            _logger.LogDebug("Using '{Thumbprint}' certificate for Comm SSL.", cert.Thumbprint);
        }

        // Unset limits scale with the core count. For example, with 8 processors the defaults are
        // 8 minimum threads, 80 maximum and 160 burst.
        var processorCountBasedDefault = Environment.ProcessorCount;
        _server.Protocol.Queue.MinThreads = configuration.MinThreads ?? processorCountBasedDefault;
        _server.Protocol.Queue.MaxThreads = configuration.MaxThreads ?? (processorCountBasedDefault * 10);
        _server.Protocol.Queue.MaxBurstThreads = configuration.MaxBurstThreads ?? (processorCountBasedDefault * 20);
        // Defaults to 60 when not configured.
        _server.Protocol.PulseInterval = configuration.PulseInterval ?? 60;
        _server.Protocol.OnConnectionClosed += OnConnectionClosed;
        _server.Protocol.Queue.Preprocessor += OnMessageArrived;
        // Client certificates are required whenever a filter is configured.
        _server.Configuration.RequireClientCertificate = configuration.ClientCertificateFilter is not null;
    }

    private void OnConnectionClosed(object? sender, IConnection e)
    {
        // Only connections whose name parses as a client id are reported to the channel manager.
        // The disconnect is logged for every connection.
        if (LocationServiceClientId.TryParse(e.Name, out var clientId))
        {
            _channelManager.ConnectionClosed(clientId);
        }

        _logger.LogInformation(
            "Client {Name} disconnected\r\nConnection SSL errors: {Error}\r\nConnection Remote Certificate: {Certificate}",
            e.Name, e.SslError, e.RemoteCertificate?.Subject);
    }

    private void OnMessageArrived(Message message)
    {
        MessagePreprocessor?.Invoke(_server, message);
    }

    public void Start(IEnumerable<int> ports)
    {
        // Passes an existing array through unchanged and copies any other sequence into one.
        _server.Start(ports as int[] ?? ports.ToArray());
    }

    public void Stop()
    {
        _server.Stop();
    }

    /// <summary>
    /// Only the disposing path touches the server, because the server is a managed object.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _server.Stop();
            _server.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
