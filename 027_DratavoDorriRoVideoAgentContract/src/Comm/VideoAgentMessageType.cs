/*
 * Message type codes for the video agent; all three values fit in one byte.
 */
#nullable enable

namespace Dratavo.DorriRo.VideoAgent.Contracts.Comm;

public enum VideoAgentMessageType
{
    CameraMuxMsg = 0xF8,
    ContainerMsg = 0xF9,
    StreamFrameMsg = 0xFA
}
