#nullable enable

using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Comm;

/// <summary>
/// A stream is prepared first, then started by the id that preparing returned.
/// </summary>
public interface IXvaServerChannel
{
    /// <summary>
    /// Prepares stream with the provided stream parameters
    /// </summary>
    /// <param name="cameraInfo">Camera information object</param>
    /// <param name="streamParameters">Stream Parameter to use when initializing a stream</param>
    /// <returns>Info about the prepared stream</returns>
    Task<StreamSetupResult> PrepareStreamAsync(CameraInfo cameraInfo, StreamParameters streamParameters);

    /// <summary>
    /// Starts previously prepared stream
    /// </summary>
    /// <param name="streamId">StreamId obtained from StreamSetupResult of PrepareStreamAsync</param>
    Task<StreamSetupResult> StartStreamAsync(int streamId);

    /// <summary>
    /// Stops the stream; plays nicely with multiple users (refcounting)
    /// </summary>
    Task StopStreamAsync(int streamId);

    /// <summary>
    /// Discovers cameras near Va request
    /// </summary>
    /// <returns>IEnumerable of discovered camera</returns>
    Task<List<CameraInfo>> DiscoverCamerasAsync();

    /// <summary>
    /// Changes stream parameters over running stream
    /// </summary>
    Task ChangeStreamAsync(int streamId, StreamParameters streamParameters);

    /// <summary>
    /// Initiates a move event
    /// </summary>
    /// <param name="moveType">Defines move type</param>
    Task MoveCameraAsync(int streamId, CameraMoveType moveType);

    /// <summary>
    /// Instructs camera to stop any movement
    /// </summary>
    Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId);

    /// <summary>
    /// Obtains camera movement status
    /// </summary>
    Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId);
}
