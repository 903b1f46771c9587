using System.Net;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.RTSP;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// Constructs the per-stream <see cref="IAdaptiveStreamSession"/> for a single XDS channel.
/// </summary>
public interface IStreamSessionFactory
{
    /// <summary>
    /// Each session is bound to one server connection and uses the given credentials and RTSP
    /// address source.
    /// </summary>
    IAdaptiveStreamSession CreateAdaptiveStreamSession(
        XdsConnectionContext xdsConnection,
        IRtspUriProvider uriProvider,
        NetworkCredential credential,
        StreamParameters streamParameters);
}
