/*
 * Bridges clients and video agent instances for camera streaming. Client requests arrive as camera
 * mux messages through Process and are dispatched by sub-message type to async handlers that call
 * the connection manager. Each handler answers on the same connection with a response carrying the
 * request's sequence number. Streams an agent prepared successfully are kept in activeStreams,
 * keyed by the client-facing XDS stream ID, so play, change, stop and move requests need a
 * successful init or test first. Frames from an agent are matched to their stream, relabelled with
 * the XDS ID and written to the client's WebSocket. Closing either the client or the agent
 * connection removes the affected streams.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.WebSockets;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.Service.CameraStreaming.Database;
using Dratavo.DorriRo.Service.CameraStreaming.Models;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using CameraInfo = Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo.CameraInfo;
using CameraMuxMessage = Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.CameraMuxMessage;
using XvaInstance = Dratavo.DorriRo.VideoAgent.Contracts.Models.XvaInstance;

namespace Dratavo.DorriRo.Service.CameraStreaming;

/// <summary>
/// Central Xva service for the Xcs. Handles all Xva-to-xcs communication and camera actions.
/// </summary>
public class CameraService : ICameraService, IProtocolHandler, IStreamFrameListener
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CameraService));

    /// <summary>
    /// Streams an agent accepted, keyed by XdsStreamId. Entries are added only in
    /// InitializeStreamAsync and removed by stop requests, failed plays or either side's connection
    /// closing. The concurrent dictionary lets the async handlers, the frame listener and the close
    /// callbacks touch it at the same time.
    /// </summary>
    private readonly ConcurrentDictionary<int, CameraStreamContext> activeStreams = new();

    private readonly IXvaConnectionManager xvaManager;
    private readonly ICameraRepository dbCameras;
    private readonly IXvaInstanceDataService instanceData;

    public CameraService(
        IXvaConnectionManager xvaConnectionManager,
        ICameraRepository cameraRepository,
        IXvaInstanceDataService xvaInstanceDataService)
    {
        xvaManager = xvaConnectionManager;
        dbCameras = cameraRepository;
        instanceData = xvaInstanceDataService;

        // Subscribing here means every stream bound to an agent is dropped when that agent
        // disconnects. Registering as frame listener routes each agent frame into
        // ProcessStreamFrame.
        xvaManager.OnConnectionClosed += OnXvaConnectionClosed;
        xvaManager.RegisterFrameListener(this);
    }

    /// <summary>
    /// Runs when an agent connection ends: each stream on that agent loses its client connection
    /// and its map entry. Unlike OnClosed, no stop request is sent to the agent.
    /// </summary>
    private void OnXvaConnectionClosed(object sender, Guid componentId)
    {
        // A ConcurrentDictionary can be enumerated while entries are removed from it; the
        // enumeration does not throw, though it may or may not see concurrent changes.
        foreach (var stream in activeStreams.Where(s => s.Value.Xva.ComponentId == componentId))
        {
            stream.Value.Connection.Disconnect();
            activeStreams.TryRemove(stream.Key, out _);
        }
    }

    /// <inheritdoc />
    public void OnConnected(IConnection connection)
    {
    }

    /// <inheritdoc />
    public void OnClosed(IConnection connection)
    {
        // One client connection can own several streams. Each is handled in turn, and a failure on
        // one is logged without stopping the rest.
        foreach (var stream in activeStreams.Where(s => object.Equals(s.Value.Connection, connection)))
        {
            try
            {
                log.InfoFormat("Camera stream XDS#{0} WebSocket connection closed, telling XVA {1} to stop stream", stream.Value.XdsStreamId, stream.Value.Xva.ComponentId);
                // The entry is removed before the agent is told to stop, so frames still arriving
                // meanwhile find no stream in ProcessStreamFrame and are dropped.
                activeStreams.TryRemove(stream.Key, out _);
                // Wait blocks this callback until the agent call finishes. Any fault surfaces as
                // an exception that is caught and logged below.
                xvaManager.StopCameraStreamAsync(stream.Value.Xva.ComponentId, stream.Value.XvaStreamId).Wait();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Failed to close stream XDS#{0}, because connection {1} was closed: {2}", stream.Value.XdsStreamId, connection?.RemoteEndPointAsString, ex);
            }
        }
    }

    /// <inheritdoc />
    public bool Process(IConnection connection, System.IO.Stream stream)
    {
        ArgumentNullException.ThrowIfNull(connection, nameof(connection));
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        int messageLength = 0;
        int messageType = 0;
        CommVersion version = default;

        // GetMessageInfo reads the header and fills in length, version and type. Data that fails
        // header parsing is the only case where this method returns false.
        if (!MessageHeader.GetMessageInfo(stream, ref messageLength, ref version, ref messageType))
        {
            log.ErrorFormat("Received unexpected data on connection {0}, not a comm message", connection.RemoteEndPointAsString);
            return false;
        }

        // When fewer than messageLength bytes remain between the current position and the end of
        // the stream, nothing is deserialized and true is returned, so the input is not reported
        // as bad data.
        if (stream.Length - stream.Position < messageLength)
        {
            return true;
        }

        try
        {
            // Only CameraMuxMessage is acted on. A ContainerMessage is logged as unexpected, and
            // any other type is ignored; both cases still return true.
            var message = MessageFactory.Create(messageType);

            if (message is CameraMuxMessage muxMessage)
            {
                muxMessage.Deserialize(stream);
                if (muxMessage.MuxSubMessage == null)
                {
                    log.ErrorFormat("CameraMuxMessage received on connection {0} was parsed successfully but sub message is null", connection.RemoteEndPointAsString);
                    return true;
                }

                // The sub-message keeps the connection so that stream contexts built from it,
                // through message.Connection, know which client receives frames.
                muxMessage.MuxSubMessage.Connection = connection;
                // The handler is not awaited, so Process returns at once. The continuation fires
                // only on a fault, such as a KeyNotFoundException from GetStreamContext. It then
                // answers with an error response that reuses the received sub-message as its body.
                _ = ProcessVideoAgentMessageAsync(connection, muxMessage).ContinueWith(t =>
                {
                    log.ErrorFormat("Error occurred while handling camera message on connection {0} with exception: {1}", connection.RemoteEndPointAsString, t.Exception);
                    SendErrorMessageToCamera(connection, muxMessage.MuxSubMessage, (uint)muxMessage.Sequence);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else if (message is ContainerMessage)
            {
                log.WarnFormat("Received unexpected ContainerMessage on connection {0}", connection.RemoteEndPointAsString);
            }
        }
        catch (Exception ex)
        {
            log.ErrorFormat("Error occurred while processing incoming message on connection {0} with exception: {1}", connection.RemoteEndPointAsString, ex);
            // Exceptions from creating or deserializing the message are logged and still return
            // true, so a bad message never gets the false result reserved for non-comm data.
            return true;
        }

        return true;
    }

    /// <summary>
    /// Dispatches on the sub-message's runtime type. A type not listed here completes without any
    /// reply.
    /// </summary>
    private async Task ProcessVideoAgentMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        switch (muxMessage.MuxSubMessage)
        {
            case InitStreamMuxSubMessage:
                await ProcessInitStreamMessageAsync(connection, muxMessage);
                break;
            case TestStreamMuxSubMessage:
                await ProcessTestStreamMessageAsync(connection, muxMessage);
                break;
            case PlayStreamMuxSubMessage:
                await ProcessPlayStreamMessageAsync(connection, muxMessage);
                break;
            case ChangeStreamMuxSubMessage:
                await ProcessChangeStreamMessageAsync(connection, muxMessage);
                break;
            case StopStreamMuxSubMessage:
                await ProcessStopStreamMessageAsync(connection, muxMessage);
                break;
            case DiscoverDevicesMuxSubMessage:
                await ProcessDiscoverDevicesMessageAsync(connection, muxMessage);
                break;
            case GetXvaListMuxSubMessage:
                await ProcessGetXvaListMessageAsync(connection, muxMessage);
                break;
            case MoveCameraMuxSubMessage:
                await ProcessMoveCameraMessageAsync(connection, muxMessage);
                break;
        }
    }

    /// <summary>
    /// Looks up the camera by DeviceId and finds its agent through the camera's XcsId. It then
    /// builds a context from the stored connection details and asks the agent to prepare a stream.
    /// The reply carries the new XDS stream ID plus the agent's events and encoding. An unknown
    /// camera ends the request with a warning and no reply.
    /// </summary>
    private async Task ProcessInitStreamMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not InitStreamMuxSubMessage initStream)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(InitStreamMuxSubMessage));
            return;
        }

        log.InfoFormat("Initializing camera stream for camera {0}", initStream.DeviceId);

        var camera = await dbCameras.GetById(initStream.DeviceId);
        if (camera == null)
        {
            log.WarnFormat("Could not find camera {0} in database", initStream.DeviceId);
            return;
        }

        // The camera's XcsId is used as the agent instance ID, the same value MapCameraInfo copies
        // into XvaId.
        var xva = await instanceData.GetXvaInstanceById(camera.XcsId);

        var streamContext = await CreateCameraStreamContextAsync(initStream, camera, xva);

        var streamResult = await InitializeStreamAsync(streamContext);

        // Send message back to camera saying operation has completed
        var returnMessage = new InitStreamMuxSubMessage
        {
            DeviceId = initStream.DeviceId,
            StreamId = streamContext.XdsStreamId,
            Events = streamResult.Events,
            Last = true,
            VideoEncoding = streamResult.VideoEncoding
        };

        // Success and failure send the same body; only Status differs, "ok" or "error".
        if (streamResult.Result)
        {
            log.InfoFormat("Stream XDS#{0} -> XVA#{1} has started for streaming", streamContext.XdsStreamId, streamContext.XvaStreamId);
            SendMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
        }
        else
        {
            log.Warn("Error occured when starting stream");
            SendErrorMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
        }
    }

    /// <summary>
    /// Shared by init and test. The agent's stream ID is stored on the context even on failure, but
    /// the context enters activeStreams only when Result is true, so later play, change, stop or
    /// move requests can reach only prepared streams. TryAdd leaves any existing entry with the
    /// same XDS ID in place.
    /// </summary>
    private async Task<StreamSetupResult> InitializeStreamAsync(CameraStreamContext streamContext)
    {
        var camera = streamContext.CameraInfo;

        log.Info("Initializing camera stream");
        var result = await xvaManager.PrepareCameraStreamAsync(streamContext.Xva.ComponentId, camera, streamContext.StreamParameters);

        streamContext.XvaStreamId = result.XvaStreamId;
        if (result.Result)
        {
            activeStreams.TryAdd(streamContext.XdsStreamId, streamContext);
        }
        log.InfoFormat("Stream XDS#{0} -> XVA#{1} has been initialized", streamContext.XdsStreamId, streamContext.XvaStreamId);

        return result;
    }

    /// <summary>
    /// Turns a database camera into the agent's CameraInfo, copying only the first ONVIF and the
    /// first RTSP connection of the camera. Other connection types are not passed on.
    /// </summary>
    private Task<CameraStreamContext> CreateCameraStreamContextAsync(InitStreamMuxSubMessage message, Camera camera, XvaInstance xva)
    {
        var cameraInfo = MapCameraInfo(camera);

        // FirstOrDefault yields null when the camera has no ONVIF entry. Casting that null leaves
        // onvifConnection null, so the block below is skipped.
        var onvifConnection = (OnvifConnection)camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == CameraConnectionType.Onvif);
        // MapCameraInfo always creates ConnectionInfo, so here only the presence of a stored
        // connection decides.
        if (onvifConnection != null && cameraInfo.ConnectionInfo != null)
        {
            // A missing credential or secret becomes an empty password rather than null.
            cameraInfo.ConnectionInfo.OnvifConnectionInfo = new OnvifConnectionInfo
            {
                Enabled = true,
                Url = onvifConnection.DeviceServiceUri,
                Username = onvifConnection.Username,
                Password = onvifConnection.Credential?.Secret ?? "",
                IgnoreCertificateErrors = onvifConnection.IgnoreCertificateErrors
            };
        }

        var rtspConnection = (RtspConnection)camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == CameraConnectionType.Rtsp);
        if (rtspConnection != null && cameraInfo.ConnectionInfo != null)
        {
            // The stored RTSP DeviceServiceUri is sent as the main stream URI; the preview URI is
            // copied as stored.
            cameraInfo.ConnectionInfo.RtspConnectionInfo = new RtspConnectionInfo
            {
                MainStreamUri = rtspConnection.DeviceServiceUri,
                PreviewStreamUri = rtspConnection.PreviewStreamUri,
                Username = rtspConnection.Username,
                Password = rtspConnection.Credential?.Secret ?? ""
            };
        }

        // No asynchronous work happens here; Task.FromResult keeps the awaitable shape the callers
        // use.
        return Task.FromResult(new CameraStreamContext
        {
            Xva = xva,
            CameraInfo = cameraInfo,
            StreamParameters = message.StreamParameters,
            Connection = message.Connection
        });
    }

    /// <summary>
    /// Starts with an empty CameraConnectionInfo that the caller fills in per connection type.
    /// </summary>
    private static CameraInfo MapCameraInfo(Camera camera)
    {
        return new CameraInfo
        {
            Id = camera.Id,
            ConnectionInfo = new CameraConnectionInfo(),
            Name = camera.Name,
            XvaId = camera.XcsId,
            Details = new CameraDetails
            {
                Fqdn = camera.Fqdn,
                HostName = camera.HostName,
                IpAddress = camera.IpAddress,
                MacAddress = camera.MacAddress,
                Manufacturer = camera.Manufacturer,
                Model = camera.Model,
                Serial = camera.Serial,
            }
        };
    }

    /// <summary>
    /// For test requests the camera description comes wholly from the client message, not the
    /// database.
    /// </summary>
    private Task<CameraStreamContext> CreateCameraStreamContextAsync(TestStreamMuxSubMessage camera, XvaInstance xva)
    {
        return Task.FromResult(new CameraStreamContext
        {
            Xva = xva,
            CameraInfo = camera.CameraInfo,
            StreamParameters = camera.StreamParameters,
            Connection = camera.Connection
        });
    }

    /// <summary>
    /// Prepares a stream for a camera described in the request itself, taking the agent from
    /// CameraInfo.XvaId. If the request names a stored camera, empty ONVIF or RTSP passwords are
    /// filled from the stored credentials. Passwords supplied by the client are kept.
    /// </summary>
    private async Task ProcessTestStreamMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not TestStreamMuxSubMessage initStream)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(TestStreamMuxSubMessage));
            return;
        }

        var xva = await instanceData.GetXvaInstanceById(initStream.CameraInfo.XvaId);

        var streamContext = await CreateCameraStreamContextAsync(initStream, xva);

        log.InfoFormat("Testing stream on XVA {0}", xva.ComponentId);

        // Id is nullable. Both null and Guid.Empty skip the database lookup, so the request is
        // used exactly as sent.
        if (initStream.CameraInfo.Id is not null && initStream.CameraInfo.Id != Guid.Empty)
        {
            var camera = await dbCameras.GetById(initStream.CameraInfo.Id.Value);
            if (camera != null)
            {
                var onvifConnection = (OnvifConnection)camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == CameraConnectionType.Onvif);
                var onvifInfo = streamContext.CameraInfo.ConnectionInfo?.OnvifConnectionInfo;
                // A password is replaced only when it is empty and the request already carries
                // ONVIF info. The stored record never adds a connection type the client left out.
                if (onvifInfo != null && string.IsNullOrEmpty(onvifInfo.Password) && onvifConnection != null)
                {
                    log.DebugFormat("Setting ONVIF credentials from DB for camera {0}", camera.Id);
                    onvifInfo.Password = onvifConnection.Credential?.Secret ?? "";
                }

                var rtspConnection = (RtspConnection)camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == CameraConnectionType.Rtsp);
                var rtspInfo = streamContext.CameraInfo.ConnectionInfo?.RtspConnectionInfo;
                if (rtspInfo != null && string.IsNullOrEmpty(rtspInfo.Password) && rtspConnection != null)
                {
                    log.DebugFormat("Setting RTSP credentials from DB for camera {0}", camera.Id);
                    rtspInfo.Password = rtspConnection.Credential?.Secret ?? "";
                }
            }
        }

        // Success adds the stream to activeStreams just as an init does, so a tested stream can
        // then be played, moved and stopped the same way.
        var streamResult = await InitializeStreamAsync(streamContext);

        // Send message back to camera saying operation has completed
        var returnMessage = new TestStreamMuxSubMessage
        {
            StreamId = streamContext.XdsStreamId,
            Events = streamResult.Events,
            Last = true,
            VideoEncoding = streamResult.VideoEncoding
        };

        if (streamResult.Result)
        {
            log.InfoFormat("Stream XDS#{0} -> XVA#{1} has started for testing", streamContext.XdsStreamId, streamContext.XvaStreamId);
            SendMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
        }
        else
        {
            SendErrorMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
        }
    }

    /// <summary>
    /// Starts a prepared stream on its agent. GetStreamContext throws for an unknown StreamId,
    /// which faults this task, so Process's continuation sends the error reply.
    /// </summary>
    private async Task ProcessPlayStreamMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not PlayStreamMuxSubMessage playStream)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(PlayStreamMuxSubMessage));
            return;
        }

        var streamContext = GetStreamContext(playStream.StreamId);

        var streamResult = await xvaManager.StartCameraStreamAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
        var playReturnMessage = new PlayStreamMuxSubMessage
        {
            StreamId = streamContext.XdsStreamId,
            Events = streamResult.Events,
            Last = true
        };

        if (streamResult.Result)
        {
            log.InfoFormat("Stream XDS#{0} -> XVA#{1} is now playing", streamContext.XdsStreamId, streamContext.XvaStreamId);
            SendMessageToCamera(connection, playReturnMessage, (uint)muxMessage.Sequence);
        }
        else
        {
            log.Warn("Error occured when playing stream, sending error response");
            SendErrorMessageToCamera(connection, playReturnMessage, (uint)muxMessage.Sequence);
            // After a failed start, the error reply goes out first. The stream is then removed and
            // the agent told to stop, so a failed play leaves no entry behind.
            await StopStreamAsync(streamContext.XdsStreamId);
        }
    }

    /// <summary>
    /// The other handlers check with TryGetValue, log and return without replying. A miss here
    /// throws instead, so the client of a play request still gets an error response.
    /// </summary>
    private CameraStreamContext GetStreamContext(int xdsStreamId)
    {
        if (!activeStreams.TryGetValue(xdsStreamId, out var streamContext))
        {
            log.WarnFormat("Stream XDS#{0} could not be found in active streams", xdsStreamId);
            throw new KeyNotFoundException($"Stream XDS#{xdsStreamId} could not be found in active streams");
        }

        return streamContext;
    }

    /// <summary>
    /// Forwards new parameters to the agent and replies with an empty sub-message marked ok once
    /// the call completes. A fault from the call skips this reply and leads to the error response
    /// from Process.
    /// </summary>
    private async Task ProcessChangeStreamMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not ChangeStreamMuxSubMessage request)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(ChangeStreamMuxSubMessage));
            return;
        }

        // An unknown stream gets no reply at all.
        if (!activeStreams.TryGetValue(request.StreamId, out var streamContext))
        {
            log.Warn("Received a change stream parameter message for a stream session that could not be found");
            return;
        }

        log.InfoFormat("Changing camera stream parameters for stream XDS#{0}", request.StreamId);

        await xvaManager.ChangeStreamParametersAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId, request.StreamParameters);

        ChangeStreamMuxSubMessage returnMessage = new();
        SendMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
    }

    private async Task ProcessStopStreamMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not StopStreamMuxSubMessage stopStream)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(StopStreamMuxSubMessage));
            return;
        }

        if (!activeStreams.TryGetValue(stopStream.StreamId, out var streamContext))
        {
            log.WarnFormat("Received a stop stream message for a stream XDS#{0} that could not be found", stopStream.StreamId);
            return;
        }

        // Goes through the shared stop path, so the entry is removed before the agent is
        // contacted. The ok reply follows only once the agent call has finished.
        await StopStreamAsync(streamContext.XdsStreamId);

        var returnMessage = new StopStreamMuxSubMessage();
        SendMessageToCamera(connection, returnMessage, (uint)muxMessage.Sequence);
    }

    /// <summary>
    /// Shared stop path for stop requests and failed plays. TryRemove means a second call for the
    /// same ID only logs a warning and does not contact the agent again.
    /// </summary>
    private async Task StopStreamAsync(int xdsStreamId)
    {
        if (!activeStreams.TryRemove(xdsStreamId, out var xcsSession))
        {
            log.WarnFormat("Can't stop stream XDS#{0}, stream not found in active sessions", xdsStreamId);
            return;
        }

        await xvaManager.StopCameraStreamAsync(xcsSession.Xva.ComponentId, xcsSession.XvaStreamId);
    }

    /// <summary>
    /// Asks the agent named in the request to discover cameras and returns its list unchanged. No
    /// active stream is needed.
    /// </summary>
    private async Task ProcessDiscoverDevicesMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not DiscoverDevicesMuxSubMessage discoverCameras)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(DiscoverDevicesMuxSubMessage));
            return;
        }

        var xvaId = discoverCameras.XvaId;

        var discovered = await xvaManager.DiscoverCamerasAsync(xvaId);
        var discoverCamerasMessage = new DiscoverDevicesMuxSubMessage { DiscoveredCameras = discovered };

        SendMessageToCamera(connection, discoverCamerasMessage, (uint)muxMessage.Sequence);
    }

    /// <summary>
    /// Returns all known agent instances. The request's sub-message is never read, so no type check
    /// is made.
    /// </summary>
    private async Task ProcessGetXvaListMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        var result = await instanceData.GetAllXvaInstances();
        var messageBody = new GetXvaListMuxSubMessage
        {
            XvaList = result
        };

        SendMessageToCamera(connection, messageBody, (uint)muxMessage.Sequence);
    }

    /// <summary>
    /// Camera movement for an active stream. Get and Stop return the agent's AllowedMoves; every
    /// other move type calls MoveCameraAsync, and that reply leaves AllowedMoves unset.
    /// </summary>
    private async Task ProcessMoveCameraMessageAsync(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not MoveCameraMuxSubMessage moveCameraMessage)
        {
            log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(MoveCameraMuxSubMessage));
            return;
        }

        if (!activeStreams.TryGetValue(moveCameraMessage.StreamId, out var streamContext))
        {
            log.WarnFormat("Received a move camera message for a stream XDS#{0} that could not be found", moveCameraMessage.StreamId);
            return;
        }

        var messageBody = new MoveCameraMuxSubMessage();

        switch (moveCameraMessage.MoveType)
        {
            case CameraMoveType.Get:
                {
                    messageBody.AllowedMoves = await xvaManager.GetCameraMovementStatusAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
                    break;
                }
            case CameraMoveType.Stop:
                {
                    messageBody.AllowedMoves = await xvaManager.StopCameraMovementAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
                    break;
                }
            // Any CameraMoveType value other than Get and Stop is treated as a movement command
            // and passed to the agent as it is.
            default:
                {
                    await xvaManager.MoveCameraAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId, moveCameraMessage.MoveType);
                    break;
                }
        }

        SendMessageToCamera(connection, messageBody, (uint)muxMessage.Sequence);
    }

    /// <summary>
    /// Sets Status and Mode on the passed body itself, so the caller's object is changed. The
    /// envelope comes from MessageFactory for the camera mux type; if that yields no
    /// CameraMuxMessage, the reply is dropped after logging.
    /// </summary>
    private static void SendMessageToCamera(IConnection connection, CameraMuxSubMessage body, uint sequenceId)
    {
        body.Status = "ok";
        body.Mode = "resp";

        var messageResponse = MessageFactory.Create((byte)MessageType.CameraMux) as CameraMuxMessage;
        if (messageResponse == null)
        {
            log.Error("Error creating CameraMuxMessage");
            return;
        }

        SendMessage(connection, body, sequenceId, messageResponse);
    }

    /// <summary>
    /// Same as SendMessageToCamera but with status "error". Process also calls it with the client's
    /// own sub-message, which is then rewritten as the reply.
    /// </summary>
    private static void SendErrorMessageToCamera(IConnection connection, CameraMuxSubMessage body, uint sequenceId)
    {
        log.WarnFormat("Sending error response for {0} with ID {1}", body.GetType(), sequenceId);

        body.Status = "error";
        body.Mode = "resp";

        var messageResponse = MessageFactory.Create((byte)MessageType.CameraMux) as CameraMuxMessage;
        if (messageResponse == null)
        {
            log.Error("Error creating CameraMuxMessage");
            return;
        }

        SendMessage(connection, body, sequenceId, messageResponse);
    }

    /// <summary>
    /// Marks the envelope as a response and echoes the request's sequence number, so a reply can be
    /// paired with its request. The int-to-uint-to-int round trip keeps the same bits.
    /// </summary>
    private static void SendMessage(IConnection connection, CameraMuxSubMessage body, uint sequenceId, CameraMuxMessage messageResponse)
    {
        messageResponse.Flags |= MessageFlags.Response;
        messageResponse.Sequence = (int)sequenceId;
        messageResponse.MuxSubMessage = body;

        using var messageStream = new MemoryStream();
        messageResponse.Serialize(messageStream);
        // GetBuffer returns the whole backing array, which can be longer than the data. The span
        // up to Position holds just the bytes Serialize wrote.
        connection.Send(messageStream.GetBuffer().AsSpan(0, (int)messageStream.Position));
    }

    /// <summary>
    /// Handle frame received from XVA. Finds the stream of the sending XVA and sends it back to the client over the WebSocket
    /// connection,
    /// </summary>
    public async Task ProcessStreamFrame(Guid componentId, StreamFrameMessage streamFrame)
    {
        ArgumentNullException.ThrowIfNull(streamFrame);

        // A frame matches a stream only when both the sending agent's component ID and the agent
        // stream ID agree. The scan runs over all active streams for every frame.
        var stream = activeStreams.FirstOrDefault(stream => stream.Value.Xva.ComponentId == componentId && stream.Value.XvaStreamId == streamFrame.StreamId);
        // FirstOrDefault on a dictionary yields a default KeyValuePair whose Value is null, so
        // frames for unknown or already removed streams are silently dropped.
        if (stream.Value == null)
        {
            return;
        }

        // Externally streaming frames need to use the proper stream ID, since the client doesn't know what XVA is sending it
        streamFrame.StreamId = (byte)stream.Value.XdsStreamId;

        // The frame object itself was changed above, so the serialized bytes carry the XDS stream
        // ID, narrowed to a byte, instead of the agent's.
        using var serializedFrame = new MemoryStream();
        streamFrame.Serialize(serializedFrame);

        // Only WebSocket clients receive frames; a stream whose connection is of another type gets
        // nothing.
        if (stream.Value.Connection is WebSocketConnection websocket)
        {
            try
            {
                websocket.Send(serializedFrame.GetBuffer().AsSpan(0, (int)serializedFrame.Position));
            }
            catch (Exception ex)
            {
                log.ErrorFormat("{0}: Error sending to {1}: {2}",
                    websocket,
                    websocket.RemoteEndPointAsString,
                    ex.Message);

                // A failed send logs only the exception message and disconnects the client. The
                // stream entry itself is not removed here.
                websocket.Disconnect();
            }
        }
    }
}
