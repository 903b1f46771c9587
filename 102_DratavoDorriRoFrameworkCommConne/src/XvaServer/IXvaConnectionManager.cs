using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer;

/// <summary>
/// Receives every stream frame the manager processes, with the component id of the agent that
/// sent it, once it has been added through RegisterFrameListener.
/// </summary>
public interface IStreamFrameListener
{
    Task ProcessStreamFrame(Guid componentId, StreamFrameMessage streamFrame);
}

/// <summary>
/// Tracks registered agent connections and routes stream, discovery and pan-tilt-zoom requests to
/// the agent that owns a camera.
/// </summary>
public interface IXvaConnectionManager
{
    /// <summary>
    ///  Register a connection with the XVA instance and add it to the connection manager.
    /// </summary>
    /// <param name="connection">The newly created commbinary connection.</param>
    /// <param name="xvaInstance">The connecting XVA we want to register on the existing instance.</param>
    /// <param name="systemTick">Comm system tick.</param>
    /// <param name="token">Token passed from SXA to validate that the XVA is registering to valid SXA.</param>
    /// <param name="deviceId">Device ID passed from the client.</param>
    Task<RegisterErrorCode> Register(ICommConnection connection, XvaInstance xvaInstance, uint systemTick, string token, string deviceId);

    /// <summary>
    /// Event fired when a client connection is closed.
    /// </summary>
    event EventHandler<Guid> OnConnectionClosed;

    /// <summary>
    /// Prepare the stream setup and establish the connection to the XVA host for the instance that contains the specified camera
    /// </summary>
    /// <param name="componentId">The component ID of the XVA host</param>
    /// <param name="cameraInfo">The camera info described by <see cref="CameraInfo"/></param>
    /// <param name="streamParameters">The stream parameters described by <see cref="StreamParameters"/></param>
    /// <returns><see cref="StreamSetupResult"/>that holds the stream settings to setup the plumbing on SXA to start streaming.</returns>
    Task<StreamSetupResult> PrepareCameraStreamAsync(Guid componentId, CameraInfo cameraInfo, StreamParameters streamParameters);

    /// <summary>
    /// Start the real time stream for the requested camera.
    /// </summary>
    /// <param name="componentId">The ID of the XVA instance host</param>
    /// <param name="xvaStreamId">The XVA Stream ID</param>
    /// <returns>Returns <see cref="StreamSetupResult"/> containing the stream parameters</returns>
    Task<StreamSetupResult> StartCameraStreamAsync(Guid componentId, int xvaStreamId);

    /// <summary>
    /// Stops the real time stream of the requested camera.
    /// </summary>
    /// <param name="componentId">The ID of the XVA instance host</param>
    /// <param name="xvaStreamId">The XVA Stream ID</param>
    Task StopCameraStreamAsync(Guid componentId, int xvaStreamId);

    /// <summary>
    /// Change the Stream Parameters of the requested camera.
    /// </summary>
    /// <param name="componentId">The ID of the XVA instance host</param>
    /// <param name="xvaStreamId">The XVA Stream ID</param>
    /// <param name="streamParameters">The new stream parameters</param>
    Task ChangeStreamParametersAsync(Guid componentId, int xvaStreamId, StreamParameters streamParameters);

    /// <summary>
    /// Process client side connection disconnect event.
    /// </summary>
    /// <param name="connection">The msgio connection that is disconnected.</param>
    void ProcessClientDisconnection(Dratavo.Comm.IConnection connection);
    /// <summary>
    /// Discovers the cameras that are connected to the XVA and returns a list of <see cref="CameraInfo"/>
    /// </summary>
    /// <param name="xvaId">The ID of the requested XVA instance</param>
    Task<List<CameraInfo>> DiscoverCamerasAsync(int xvaId);
    /// <summary>
    /// Moves the camera on the given stream in the direction given by moveType.
    /// </summary>
    Task MoveCameraAsync(Guid componentId, int xvaStreamId, CameraMoveType moveType);
    /// <summary>
    /// Returns the moves the camera allows once it has stopped.
    /// </summary>
    Task<CameraAllowedMoves> StopCameraMovementAsync(Guid componentId, int xvaStreamId);
    /// <summary>
    /// Returns the moves currently allowed without moving the camera.
    /// </summary>
    Task<CameraAllowedMoves> GetCameraMovementStatusAsync(Guid componentId, int xvaStreamId);

    /// <summary>
    /// Called by the client channel for every frame or container, so this runs once per frame.
    /// </summary>
    Task ProcessStreamFrame(ICommConnection connection, StreamFrameMessage streamFrame);
    /// <summary>
    /// Adds a listener that is given every processed frame.
    /// </summary>
    void RegisterFrameListener(IStreamFrameListener streamFrameListener);
    /// <summary>
    /// Removes a listener so it is no longer given frames.
    /// </summary>
    void UnregisterFrameListener(IStreamFrameListener streamFrameListener);
}
