/*
 * Stream states numbered 0 to 4; a default value reads as Uninitialized.
 */
namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

public enum StreamStatus
{
    Uninitialized = 0,
    Initialized,
    Playing,
    Paused,
    Stopped
}
