#nullable enable

using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Comm;

public interface IXvaClientChannel
{
    /// <summary>
    /// Method to register VA (either fresh or reconnect with MC and VA]
    /// </summary>
    /// <returns>Register result</returns>
    Task<RegisterResponse> Register(XvaInstance xvaInstance, uint systemTick, string token, string deviceId);

    /// <summary>
    /// Kept only for existing callers; new frame traffic goes through SendFrameAsync.
    /// </summary>
    [Obsolete("Obsoleted in favour of SendFramesAsync")]
    Task SendContainerAsync(int streamId, IEnumerable<Mp4Container> containers);

    /// <summary>
    /// Pushes a video frame to listener event
    /// </summary>
    Task SendFrameAsync(StreamFrameMessage streamFrame);
}
