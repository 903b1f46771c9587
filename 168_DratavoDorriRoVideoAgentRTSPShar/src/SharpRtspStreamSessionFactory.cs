using System.Net;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;

/// <summary>
/// Factory class for generating <see cref="IAdaptiveStreamSession"/> instances for a given stream,
/// using the <see cref="SharpRtspStreamSession"/> implementation.
/// </summary>
/// <param name="loggerFactory">A logging factory instance to use when generating loggers for new stream sessions</param>
public sealed class SharpRtspStreamSessionFactory(ILoggerFactory loggerFactory) : Comm.IStreamSessionFactory
{
    /// <inheritdoc/>
    public IAdaptiveStreamSession CreateAdaptiveStreamSession(XdsConnectionContext xdsConnection,
        IRtspUriProvider uriProvider, NetworkCredential credential, StreamParameters streamParameters)
    {
        // Each session gets its own typed logger. The credential may be null, which means
        // connecting without login.
        var logger = loggerFactory.CreateLogger<SharpRtspStreamSession>();
        return new SharpRtspStreamSession(logger, xdsConnection, streamParameters, uriProvider, credential);
    }
}
