/*
 * Declares an asynchronous lookup that maps stream parameters to the RTSP URI to open.
 */
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP;

public interface IRtspUriProvider
{
    Task<Uri> GetStreamUriAsync(StreamParameters streamParameters);
}
