using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.RTSP;

/// <summary>
///     Represents an adaptive stream session that supports on-the-fly parameter changes.
///     Implementations allow updating stream quality or other parameters without tearing down the session.
/// </summary>
public interface IAdaptiveStreamSession : IStreamSession
{
    /// <summary>
    ///     Updates the stream parameters for an active session.
    /// </summary>
    /// <param name="streamParameters">The new desired stream parameters.</param>
    /// <returns>A task that completes when the parameter change has been applied.</returns>
    Task ChangeStreamParametersAsync(StreamParameters streamParameters);
}
