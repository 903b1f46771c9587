using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;

/// <summary>
/// Type numbers of the camera-stream messages, the same the video agent uses for them.
/// </summary>
public enum MessageType
{
    CameraMux = VideoAgentMessageType.CameraMuxMsg,
    Container = VideoAgentMessageType.ContainerMsg
}
