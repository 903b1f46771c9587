using Dratavo.Comm;

namespace Dratavo.DorriRo.Service.CameraStreaming;

/// <summary>
/// The camera service as the camera-stream WebSocket uses it: the protocol handler of the
/// browser's connection.
/// </summary>
public interface ICameraService : IProtocolHandler
{
}
