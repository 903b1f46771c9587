/*
 * Handles camera streaming requests that arrive on client connections and relays video between
 * those clients and video agents reached through the XVA connection manager. Process reads a
 * framed message, and each CameraMuxMessage goes to an async handler chosen by its sub-message
 * type; the handler replies on the same connection, reusing the request's SequentialId. Init and
 * test requests build a CameraStreamContext, prepare and then start the stream on the XVA, and
 * register the context in _activeStreams under its XdsStreamId; change, stop and move requests act
 * only on a stream owned by the requesting connection. The first prepared stream starts one
 * background loop that moves media containers from the manager's channel, through the stream
 * buffer, to the owning WebSocket client. Streams are removed when the client or the XVA
 * connection closes, when forwarding fails, when a start fails or is stopped, or when the loop
 * ends.
 */
using log4net;
using log4net.Core;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.CameraStreaming.Database;
using Dratavo.HelpDesk.Service.CameraStreaming.Models;
using Dratavo.HelpDesk.Service.CameraStreaming.Models.Messages.Comm;
using Dratavo.HelpDesk.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;
using Dratavo.DorriRo.Framework.CommConnections.XcsServer;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using System.Collections.Concurrent;
using System.Reflection;

namespace Dratavo.HelpDesk.Service.CameraStreaming;

public class CameraService : ICameraService, IProtocolHandler
{
    private const string _logPrefix = "";
    private readonly IXvaConnectionManager _xvaConnectionManager;
    private readonly ICameraRepository _cameraRepository;
    private readonly IXvaInstanceDataService _xvaInstanceDataService;
    /// <summary>
    /// Its token governs the container loop, which keeps running while no cancellation has been
    /// requested.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Active streams keyed by XdsStreamId. Each context holds the owning client connection plus
    /// the XVA instance and XvaStreamId that address the video agent. Entries are added only after
    /// a successful prepare and removed by StopStreamAsync or by the close handlers.
    /// </summary>
    private readonly ConcurrentDictionary<int, CameraStreamContext> _activeStreams = new ConcurrentDictionary<int, CameraStreamContext>();
    private readonly ICameraStreamBuffer _cameraStreamBuffer;

    /// <summary>
    /// Set to 0 or 1 to ensure that only one container loop runs. It is static, so it is shared by
    /// every CameraService instance. PrepareCameraStreamAsync sets it with CompareExchange, and the
    /// loop's finally resets it so that a later prepare can start the loop again.
    /// </summary>
    private static int _queueInitialized;

    public CameraService(
        IXvaConnectionManager xvaConnectionManager,
        ICameraRepository cameraRepository,
        IXvaInstanceDataService xvaInstanceDataService,
        ICameraStreamBuffer cameraStreamBuffer)
    {
        _xvaConnectionManager = xvaConnectionManager;
        _cameraRepository = cameraRepository;
        _xvaInstanceDataService = xvaInstanceDataService;
        // Subscribing in the constructor means streams served by an XVA whose connection drops are
        // cleaned up without any client request.
        _xvaConnectionManager.OnConnectionClosed += OnVxaConnectionClosed;
        _cameraStreamBuffer = cameraStreamBuffer;
    }

    /// <summary>
    /// For every stream on the closed XVA, closes the client's connection and drops the entry; no
    /// stop request is sent to the XVA here. A ConcurrentDictionary can be enumerated while entries
    /// are removed, so TryRemove inside the loop does not throw.
    /// </summary>
    private void OnVxaConnectionClosed(object? sender, Guid componentId)
    {
        foreach (var stream in _activeStreams.Where(s => s.Value.Xva.ComponentId == componentId))
        {
            stream.Value.Connection.Close();
            _activeStreams.TryRemove(stream.Key, out _);
        }
    }

    public void OnConnected(IConnection connection)
    {
        // Not needed, we'll wait till the camera communicates;
    }

    /// <summary>
    /// Finds every stream owned by the closed connection by comparing connections with Equals. Each
    /// entry is removed before the XVA stop call, so concurrent handlers stop finding it. Each stop
    /// is awaited synchronously with Wait, and a failure is logged for that stream only; the
    /// remaining streams are still processed.
    /// </summary>
    public void OnClosed(IConnection connection)
    {
        foreach (var stream in _activeStreams.Where(s => Equals(s.Value.Connection, connection)))
        {
            try
            {
                _log.InfoFormat("Camera stream XDS#{0} WebSocket connection closed, telling XVA {1} to stop stream", stream.Value.XdsStreamId, stream.Value.Xva.ComponentId);
                _activeStreams.TryRemove(stream.Key, out _);
                _xvaConnectionManager.StopCameraStreamAsync(stream.Value.Xva.ComponentId, stream.Value.XvaStreamId).Wait();
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Failed to close stream XDS#{0}, because connection {1} was closed: {2}", stream.Value.XdsStreamId, connection?.RemoteEndPointAsString, e);
            }
        }
    }

    /// <summary>
    /// Returns false when no message header can be read. It returns true when a message was handled
    /// or when the body has not fully arrived yet.
    /// </summary>
    public bool Process(IConnection connection, Stream stream)
    {
        ArgumentNullException.ThrowIfNull(connection, nameof(connection));
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));

        var length = 0;
        var messageId = 0;
        CommVersion commVersion = default;
        if (!MessageHeader.GetMessageInfo(stream, ref length, ref commVersion, ref messageId))
            return false;

        // Example: the header announces 500 bytes but only 300 remain after the current position,
        // so the method returns true without deserializing anything.
        if (stream.Length - stream.Position < length)
            return true;

        // Only CameraMuxMessage is acted on. A ContainerMessage is just logged, and any other type
        // is ignored; all three cases still return true.
        var message = MessageFactory.Create(messageId);
        switch (message)
        {
            case CameraMuxMessage muxMessage:
                muxMessage.Deserialize(stream);
                // The connection is attached to the sub-message because PrepareCameraStreamAsync
                // copies it into the stream context, where it marks the stream's owner for later
                // ownership checks.
                muxMessage.MuxSubMessage.Connection = connection;
                // The handler is not awaited. The continuation runs only if the task faults; it
                // logs the error and sends an error response with the same SequentialId, so the
                // client still gets a reply when a handler throws.
                _ = HandleCameraMuxMessage(connection, muxMessage).ContinueWith(t =>
                {
                    _log.Error("Error while handling camera mux message", t.Exception);
                    DoSendCameraErrorStatus(connection, muxMessage.MuxSubMessage, muxMessage.SequentialId);
                }, TaskContinuationOptions.OnlyOnFaulted);
                break;
            case ContainerMessage _:
                _log.Warn("Received unexpected ContainerMessage");
                break;
        }

        return true;
    }

    /// <summary>
    /// Dispatches on the runtime type of the sub-message. Any type not listed falls through, and no
    /// response is sent.
    /// </summary>
    private async Task HandleCameraMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        switch (muxMessage.MuxSubMessage)
        {
            case InitStreamMuxSubMessage _:
                await HandleInitStreamMuxMessage(connection, muxMessage);
                break;
            case ChangeStreamMuxSubMessage _:
                await HandleChangeStreamMuxMessage(connection, muxMessage);
                break;
            case StopStreamMuxSubMessage _:
                await HandleStopStreamMuxMessage(connection, muxMessage);
                break;
            case TestStreamMuxSubMessage _:
                await HandleTestStreamMuxMessage(connection, muxMessage);
                break;
            case DiscoverDevicesMuxSubMessage _:
                await HandleDiscoverDevicesMuxMessage(connection, muxMessage);
                break;
            case GetXvaListMuxSubMessage _:
                await HandleGetXvaListMuxMessage(connection, muxMessage);
                break;
            case MoveCameraMuxSubMessage _:
                await HanldeMoveCameraMuxMessage(connection, muxMessage);
                break;
        }
    }

    /// <summary>
    /// Looks up the camera by DeviceId and its XVA instance by the camera's XcsId. If the camera is
    /// not found, only a warning is logged and no response is sent.
    /// </summary>
    private async Task HandleInitStreamMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not InitStreamMuxSubMessage initStreamMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(InitStreamMuxSubMessage));
            return;
        }

        _log.InfoFormat("Initializing camera stream for camera {0}", initStreamMessage.DeviceId);

        var camera = await _cameraRepository.GetById(initStreamMessage.DeviceId);
        if (camera == null)
        {
            _log.WarnFormat("Could not find camera {0} in database", initStreamMessage.DeviceId);
            return;
        }

        var xvaInstance = await _xvaInstanceDataService.GetXvaInstanceById(camera.XcsId);
        var streamContext = await PrepareCameraStreamAsync(initStreamMessage, camera, xvaInstance);

        await SendCameraInitStatus(connection, muxMessage, streamContext, initStreamMessage.DeviceId);
    }

    /// <summary>
    /// Uses the CameraInfo supplied in the request rather than a database record, and finds the XVA
    /// through CameraInfo.XvaId.
    /// </summary>
    private async Task HandleTestStreamMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not TestStreamMuxSubMessage testStreamMuxSubMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(TestStreamMuxSubMessage));
            return;
        }

        var xvaInstance = await _xvaInstanceDataService.GetXvaInstanceById(testStreamMuxSubMessage.CameraInfo.XvaId);

        // The context built here refers to the same CameraInfo object as the request. The
        // credential changes below therefore reach the XVA when SendTestStreamStatus prepares the
        // stream.
        var streamContext = await PrepareCameraStreamAsync(testStreamMuxSubMessage, xvaInstance);
        _log.InfoFormat("Testing stream on XVA {0}", xvaInstance.ComponentId);
        //USE CAMERA DETAILS from DB before calling Init stream for test only
        if (testStreamMuxSubMessage.CameraInfo.Id.HasValue && (testStreamMuxSubMessage.CameraInfo.Id.Value != Guid.Empty))
        {
            //Override camera details from UI from camera connections stored in DB
            var camera = await _cameraRepository.GetById(testStreamMuxSubMessage.CameraInfo.Id.Value);
            // An Id that is unknown to the repository leaves the request's connection details
            // untouched.
            if (camera != null)
            {
                //OnvifConnection
                var onvifConnection = camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == DorriRo.LocationService.Framework.Contracts.Data.CameraConnectionType.ONVIF) as DorriRo.LocationService.Framework.Contracts.Cameras.OnvifConnection;
                //RtspConnection
                var rtspConnection = camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == DorriRo.LocationService.Framework.Contracts.Data.CameraConnectionType.RTSP) as DorriRo.LocationService.Framework.Contracts.Cameras.RtspConnection;
                // These connection infos belong to the request's CameraInfo, so any of them may be
                // null when the client omitted them. The null checks below then skip that
                // connection type.
                var connectionInfo = streamContext.CameraInfo.ConnectionInfo;
                var onvifConnectionInfo = connectionInfo.OnvifConnectionInfo;
                var rtspConnectionInfo = connectionInfo.RtspConnectionInfo;
                //Fill ONVIF credentials from Db if camerainfo details from UI does not have details
                if (onvifConnectionInfo != null && string.IsNullOrEmpty(onvifConnectionInfo.Password))
                {
                    if (onvifConnection != null)
                    {
                        _log.DebugFormat("Setting ONVIF credentials from DB for camera {0}", camera.Id);
                        onvifConnectionInfo.Password = onvifConnection.Credential?.Secret ?? "";
                    }
                }
                //Fill RTSP credentials from Db if camerainfo details from UI does not have details
                if (rtspConnectionInfo != null && string.IsNullOrEmpty(rtspConnectionInfo.Password))
                {
                    // Same rule as for ONVIF: a missing database RTSP connection leaves the
                    // password empty, and a null Credential gives an empty string.
                    if (rtspConnection != null)
                    {
                        _log.DebugFormat("Setting RTSP credentials from DB for camera {0}", camera.Id);
                        rtspConnectionInfo.Password = rtspConnection.Credential?.Secret ?? "";
                    }
                }
            }
        }
        await SendTestStreamStatus(connection, muxMessage, streamContext);
    }

    /// <summary>
    /// Builds the context from the stored camera. Both connection infos start as empty objects, so
    /// the XVA never receives a null for either, and each is replaced only when the camera has a
    /// matching connection.
    /// </summary>
    private async Task<CameraStreamContext> PrepareCameraStreamAsync(InitStreamMuxSubMessage initStreamMessage, DorriRo.LocationService.Framework.Contracts.Cameras.Camera camera, XvaInstance xvaInstance)
    {
        var streamContext = new CameraStreamContext
        {
            Xva = xvaInstance,
            CameraInfo = new CameraInfo
            {
                Id = camera.Id,
                ConnectionInfo = new CameraConnectionInfo
                {
                    OnvifConnectionInfo = new OnvifConnectionInfo(),
                    RtspConnectionInfo = new RtspConnectionInfo()
                },
                Name = camera.Name,
                XvaId = (int)camera.XcsId,
                Details = new CameraDetails
                {
                    Fqdn = camera.Fqdn,
                    HostName = camera.HostName,
                    IpAddress = camera.IpAddress,
                    MacAddress = camera.MacAddress,
                    Manufacturer = camera.Manufacturer,
                    Model = camera.Model,
                    Serial = camera.Serial
                }
            },
            StreamParameters = initStreamMessage.StreamParameters,
            Connection = initStreamMessage.Connection
        };

        // FirstOrDefault takes the first entry of that type. The as cast gives null when that
        // entry is not the expected subclass, in which case the empty default stays in place.
        var onvifConnection = camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == DorriRo.LocationService.Framework.Contracts.Data.CameraConnectionType.ONVIF) as DorriRo.LocationService.Framework.Contracts.Cameras.OnvifConnection;
        var rtspConnection = camera.ConnectionInfo.FirstOrDefault(c => c.ConnectionType == DorriRo.LocationService.Framework.Contracts.Data.CameraConnectionType.RTSP) as DorriRo.LocationService.Framework.Contracts.Cameras.RtspConnection;

        if (onvifConnection != null)
        {
            // Enabled is set to true only on this path; the default ONVIF info keeps its default
            // value.
            streamContext.CameraInfo.ConnectionInfo.OnvifConnectionInfo = new OnvifConnectionInfo
            {
                Enabled = true,
                Url = onvifConnection.DeviceServiceUri,
                Username = onvifConnection.Username,
                Password = onvifConnection.Credential?.Secret ?? ""
            };
        }

        if (rtspConnection != null)
        {
            streamContext.CameraInfo.ConnectionInfo.RtspConnectionInfo = new RtspConnectionInfo
            {
                MainStreamUri = rtspConnection.DeviceServiceUri,
                PreviewStreamUri = rtspConnection.PreviewStreamUri,
                Username = rtspConnection.Username,
                Password = rtspConnection.Credential?.Secret ?? ""
            };
        }

        // No asynchronous work happens here; the context is wrapped in an already completed task.
        return await Task.FromResult(streamContext);
    }

    private async Task<CameraStreamContext> PrepareCameraStreamAsync(TestStreamMuxSubMessage testStreamMessage, XvaInstance xvaInstance)
    {
        // The request's CameraInfo object is used as is, not copied, which is why later credential
        // edits in HandleTestStreamMuxMessage take effect.
        var streamContext = new CameraStreamContext
        {
            Xva = xvaInstance,
            CameraInfo = testStreamMessage.CameraInfo,
            StreamParameters = testStreamMessage.StreamParameters,
            Connection = testStreamMessage.Connection
        };
        return await Task.FromResult(streamContext);
    }

    /// <summary>
    /// Sets the stream up in two phases: prepare, then start. If prepare fails, an error response
    /// carries the prepare events and nothing was registered. If start succeeds, an ok response
    /// carries the prepare events followed by the start events. If start fails, an error response
    /// is sent and StopStreamAsync removes the registered entry and stops the stream on the XVA.
    /// </summary>
    private async Task SendCameraInitStatus(IConnection connection, CameraMuxMessage muxMessage, CameraStreamContext streamContext, Guid deviceId)
    {
        var streamSetupResult = await PrepareCameraStreamAsync(streamContext);

        if (!streamSetupResult.Result)
        {
            var cameraMuxSubMessage = new InitStreamMuxSubMessage
            {
                DeviceId = deviceId,
                StreamId = streamContext.XdsStreamId,
                Events = streamSetupResult.Events,
                Last = true
            };
            DoSendCameraErrorStatus(connection, cameraMuxSubMessage, muxMessage.SequentialId);
            return;
        }

        var setupCameraResult = await _xvaConnectionManager.StartCameraStreamAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);

        // Sized to hold both event lists exactly. Prepare events come first, so the client sees
        // the steps in the order they happened.
        var events = new List<StreamSetupEvent>(streamSetupResult.Events.Count + setupCameraResult.Events.Count);
        events.AddRange(streamSetupResult.Events);
        events.AddRange(setupCameraResult.Events);

        var initStreamMuxSubMessage = new InitStreamMuxSubMessage
        {
            DeviceId = deviceId, StreamId = streamContext.XdsStreamId, Events = events, Last = true
        };

        if (setupCameraResult.Result)
        {
            _log.InfoFormat("Stream XDS#{0} -> XVA#{1} has started for streaming", streamContext.XdsStreamId, streamContext.XvaStreamId);
            DoSendCameraInitStatus(connection, initStreamMuxSubMessage, muxMessage.SequentialId);
            return;
        }

        _log.Warn("Error occured when starting stream");
        DoSendCameraErrorStatus(connection, initStreamMuxSubMessage, muxMessage.SequentialId);
        // The error response goes out before cleanup, so the client is told of the failure even if
        // the stop call throws.
        await StopStreamAsync(streamContext.XdsStreamId);
    }

    /// <summary>
    /// Follows the same prepare, start, and cleanup sequence as SendCameraInitStatus, but its
    /// responses are TestStreamMuxSubMessage and carry no DeviceId.
    /// </summary>
    private async Task SendTestStreamStatus(IConnection connection, CameraMuxMessage muxMessage, CameraStreamContext streamContext)
    {
        var streamSetupResult = await PrepareCameraStreamAsync(streamContext);

        if (!streamSetupResult.Result)
        {
            var testStreamMuxSubMessage = new TestStreamMuxSubMessage
            {
                StreamId = streamContext.XdsStreamId,
                Events = streamSetupResult.Events,
                Last = true
            };
            DoSendCameraErrorStatus(connection, testStreamMuxSubMessage, muxMessage.SequentialId);
            return;
        }

        var setupCameraResult = await _xvaConnectionManager.StartCameraStreamAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);

        var events = new List<StreamSetupEvent>(streamSetupResult.Events.Count + setupCameraResult.Events.Count);
        events.AddRange(streamSetupResult.Events);
        events.AddRange(setupCameraResult.Events);

        var test = new TestStreamMuxSubMessage
        {
            StreamId = streamContext.XdsStreamId, Events = events, Last = true
        };

        if (setupCameraResult.Result)
        {
            _log.InfoFormat("Stream XDS#{0} -> XVA#{1} has started for testing", streamContext.XdsStreamId, streamContext.XvaStreamId);
            DoSendCameraInitStatus(connection, test, muxMessage.SequentialId);
        }
        else
        {
            DoSendCameraErrorStatus(connection, test, muxMessage.SequentialId);
            await StopStreamAsync(streamContext.XdsStreamId);
        }
    }

    /// <summary>
    /// Starts the container loop on first use, then asks the XVA to prepare the stream. XvaStreamId
    /// is copied from the result even when preparation fails. The context is registered only on
    /// success.
    /// </summary>
    private async Task<StreamSetupResult> PrepareCameraStreamAsync(CameraStreamContext streamContext)
    {
        var camera = streamContext.CameraInfo;

        _log.Info("Initializing camera stream");

        // CompareExchange returns the previous value, so only the caller that sees 0 starts the
        // loop. Example: two prepares race; the first swaps 0 to 1 and starts the loop, and the
        // second sees 1 and skips it.
        if (Interlocked.CompareExchange(ref _queueInitialized, 1, 0) == 0)
        {
            _ = Task.Run(ProcessContainerQueueAsync, _cancellationTokenSource.Token);
        }

        var setupCameraResult = await _xvaConnectionManager.PrepareCameraStreamAsync(streamContext.Xva.ComponentId, camera, streamContext.StreamParameters);
        streamContext.XvaStreamId = setupCameraResult.XvaStreamId;

        if (setupCameraResult.Result)
            _ = _activeStreams.TryAdd(streamContext.XdsStreamId, streamContext);
        // This log line runs whether or not preparation succeeded.
        _log.InfoFormat("Stream XDS#{0} -> XVA#{1} has been initialized", streamContext.XdsStreamId, streamContext.XvaStreamId);

        return setupCameraResult;
    }

    private async Task HandleChangeStreamMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not ChangeStreamMuxSubMessage changeStreamMuxSubMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(ChangeStreamMuxSubMessage));
            return;
        }

        // The stream must exist and belong to this connection; otherwise only a warning is logged
        // and no reply is sent. This stops one client from changing another client's stream.
        if (!_activeStreams.TryGetValue(changeStreamMuxSubMessage.StreamId, out var streamContext) || !Equals(streamContext.Connection, connection))
        {
            _log.Warn("Received a change stream parameter message for a stream session that could not be found");
            return;
        }
        _log.InfoFormat("Changing camera stream parameters for stream XDS#{0}", changeStreamMuxSubMessage.StreamId);

        await _xvaConnectionManager.ChangeStreamParametersAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId, changeStreamMuxSubMessage.StreamParameters);

        var changeStreamSubMessageResult = new ChangeStreamMuxSubMessage();
        // The ok reply is empty. If the XVA call throws, this line is skipped and the fault
        // continuation in Process sends the error reply instead.
        DoSendCameraInitStatus(connection, changeStreamSubMessageResult, muxMessage.SequentialId);
    }

    private async Task HandleStopStreamMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not StopStreamMuxSubMessage stopStreamSubMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(StopStreamMuxSubMessage));
            return;
        }

        // Uses the same existence and ownership check as change requests; a stream that is missing
        // or owned elsewhere gets no reply.
        if (!_activeStreams.TryGetValue(stopStreamSubMessage.StreamId, out var streamContext) || !Equals(streamContext.Connection, connection))
        {
            _log.WarnFormat("Received a stop stream message for a stream XDS#{0} that could not be found", stopStreamSubMessage.StreamId);
            return;
        }
        await StopStreamAsync(streamContext.XdsStreamId);

        var stopStreamSubMessageResult = new StopStreamMuxSubMessage();
        DoSendCameraInitStatus(connection, stopStreamSubMessageResult, muxMessage.SequentialId);
    }

    private static readonly ILog _log = LogManager.GetLogger(typeof(CameraService));

    /// <summary>
    /// Used for every successful response, not only stream init. It marks the sub-message as an ok
    /// response and wraps it in the message created for id 248. If the factory returns anything
    /// other than a CameraMuxMessage, nothing is sent.
    /// </summary>
    private static void DoSendCameraInitStatus(IConnection connection, CameraMuxSubMessage subMessage, uint requestId)
    {
        subMessage.Status = "ok";
        subMessage.Mode = "resp";

        if (MessageFactory.Create(248) is not CameraMuxMessage sendMessage)
        {
            _log.Error("Error creating CameraMuxMessage");
            return;
        }

        sendMessage.IsResponse = true;
        sendMessage.SequentialId = requestId;
        sendMessage.CompressionLevel = System.IO.Compression.CompressionLevel.NoCompression;
        sendMessage.MuxSubMessage = subMessage;
        var stream = sendMessage.Serialize();
        // After Serialize, Position marks the number of bytes written, and that count is the
        // length sent.
        connection.Send(stream, (int)stream.Position);
    }

    /// <summary>
    /// Mirrors DoSendCameraInitStatus except for the error status; the sub-message passed in is
    /// modified in place.
    /// </summary>
    private void DoSendCameraErrorStatus(IConnection connection, CameraMuxSubMessage subMessage, uint requestId)
    {
        subMessage.Status = "error";
        subMessage.Mode = "resp";

        if (MessageFactory.Create(248) is not CameraMuxMessage sendMessage)
        {
            _log.Error("Error creating CameraMuxMessage");
            return;
        }

        sendMessage.IsResponse = true;
        sendMessage.SequentialId = requestId;
        sendMessage.CompressionLevel = System.IO.Compression.CompressionLevel.NoCompression;
        sendMessage.MuxSubMessage = subMessage;
        var stream = sendMessage.Serialize();
        connection.Send(stream, (int)stream.Position);
    }

    /// <summary>
    /// Existence and ownership are checked as for stop requests. QueryAllowedMoves and Stop both
    /// return the allowed moves in the reply. Any other move type is forwarded as a movement, and
    /// the reply leaves AllowedMoves unset.
    /// </summary>
    private async Task HanldeMoveCameraMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not MoveCameraMuxSubMessage moveCameraMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(MoveCameraMuxSubMessage));
            return;
        }

        if (!_activeStreams.TryGetValue(moveCameraMessage.StreamId, out var streamContext) || !Equals(streamContext.Connection, connection))
        {
            _log.WarnFormat("Received a move camera message for a stream XDS#{0} that could not be found", moveCameraMessage.StreamId);
            return;
        }

        var moveCameraSubMessageResult = new MoveCameraMuxSubMessage();
        if (moveCameraMessage.MoveType == CameraMoveType.QueryAllowedMoves)
        {
            moveCameraSubMessageResult.AllowedMoves = await _xvaConnectionManager.GetCameraMovementStatusAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
        }
        else if (moveCameraMessage.MoveType == CameraMoveType.Stop)
        {
            moveCameraSubMessageResult.AllowedMoves = await _xvaConnectionManager.StopCameraMovementAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
        }
        else
        {
            await _xvaConnectionManager.MoveCameraAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId, moveCameraMessage.MoveType);
        }

        DoSendCameraInitStatus(connection, moveCameraSubMessageResult, muxMessage.SequentialId);
    }

    /// <summary>
    /// Discovery runs on the XVA named in the request. It needs no active stream, so no ownership
    /// check applies.
    /// </summary>
    private async Task HandleDiscoverDevicesMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        if (muxMessage.MuxSubMessage is not DiscoverDevicesMuxSubMessage discoverDevicesMuxSubMessage)
        {
            _log.ErrorFormat("{0} is not of type {1}", nameof(muxMessage.MuxSubMessage), nameof(DiscoverDevicesMuxSubMessage));
            return;
        }
        var discoveredCameras = await _xvaConnectionManager.DiscoverCamerasAsync(discoverDevicesMuxSubMessage.XvaId);

        var discoverDevicesMuxSubMessageResult = new DiscoverDevicesMuxSubMessage
        {
            DiscoveredCameras = discoveredCameras
        };
        DoSendCameraInitStatus(connection, discoverDevicesMuxSubMessageResult, muxMessage.SequentialId);
    }

    /// <summary>
    /// Replies with every XVA instance the data service returns; the request's contents are not
    /// read.
    /// </summary>
    private async Task HandleGetXvaListMuxMessage(IConnection connection, CameraMuxMessage muxMessage)
    {
        var xvaList = await _xvaInstanceDataService.GetAllXvaInstances();

        var getXvaListMuxSubMessageResult = new GetXvaListMuxSubMessage
        {
            XvaList = xvaList
        };
        DoSendCameraInitStatus(connection, getXvaListMuxSubMessageResult, muxMessage.SequentialId);
    }

    /// <summary>
    /// Runs the container loop. On cancellation or any other exception it stops every active stream
    /// and then resets the start flag, so the next prepare starts a new loop.
    /// </summary>
    private async Task ProcessContainerQueueAsync()
    {
        try
        {
            await HandleContainerMessagesAsync();
        }
        catch (OperationCanceledException)
        {
            _log.Warn("Streaming operations were cancelled, stopping all streams");
            // Enumerating the ConcurrentDictionary while StopStreamAsync removes entries is
            // allowed.
            foreach (var stream in _activeStreams)
            {
                await StopStreamAsync(stream.Key);
            }
        }
        catch (Exception e)
        {
            _log.Warn("Exception when processing container", e);
            foreach (var stream in _activeStreams)
            {
                await StopStreamAsync(stream.Key);
            }
        }
        finally
        {
            Interlocked.Exchange(ref _queueInitialized, 0);
        }
    }

    /// <summary>
    /// Each pass waits for data on the channel; on cancellation the wait throws
    /// OperationCanceledException. The pass then drains all readable containers into the buffer and
    /// hands each free batch to its own task.
    /// </summary>
    private async Task HandleContainerMessagesAsync()
    {
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            _ = await _xvaConnectionManager.ContainerChannel.Reader.WaitToReadAsync(_cancellationTokenSource.Token);

            while (_xvaConnectionManager.ContainerChannel.Reader.TryRead(out var container))
            {
                _cameraStreamBuffer.Add(container);
            }

            // Each batch is keyed by XVA component id and XVA stream id. HandleContainerAsync
            // calls Unblock for that key in its finally, so every batch handed out here is
            // released on every path.
            foreach (var (xvaComponentId, xvaStream, containers) in _cameraStreamBuffer.GetFreeItemsAndBlock())
            {
                _ = Task.Run(() => HandleContainerAsync(xvaComponentId, xvaStream, containers));
            }
        }
    }

    /// <summary>
    /// Finds the target stream by XVA component id and XvaStreamId, a linear scan because the
    /// dictionary is keyed by XdsStreamId. If no stream matches, only the XVA is told to stop. If
    /// forwarding throws, the whole stream is stopped.
    /// </summary>
    private async Task HandleContainerAsync(Guid xvaId, int xvaStreamId, List<Mp4Container> containers)
    {
        try
        {
            if (LogExtensions.IsTraceEnabled(_log))
            {
                // The trace message, including the joined container ids, is built only when trace
                // logging is enabled.
                _log.Logger.Log(MethodBase.GetCurrentMethod()?.DeclaringType, Level.Trace, $"Received containers {string.Join(", ", containers.Select(c => c.ContainerId))} for stream XVA#{xvaStreamId}", null);
            }
            // When nothing matches, FirstOrDefault returns a default KeyValuePair whose Value is
            // null.
            var stream = _activeStreams.FirstOrDefault(stream => stream.Value.Xva.ComponentId == xvaId && stream.Value.XvaStreamId == xvaStreamId).Value;
            if (stream == null)
            {
                _log.WarnFormat("Received a container from XVA {0} for stream XVA#{1} that doesn't exist, telling video agent to stop it's stream", xvaId, xvaStreamId);
                await _xvaConnectionManager.StopCameraStreamAsync(xvaId, xvaStreamId);
                return;
            }
            await SendContainerAsync(stream, containers);
        }
        catch (Exception e)
        {
            _log.Error("Error while reading stream package", e);
            // The stream is looked up again because the failure may have happened before or after
            // the first lookup. If the stream is gone by now, only the XVA side is stopped.
            var stream = _activeStreams.FirstOrDefault(stream => stream.Value.Xva.ComponentId == xvaId && stream.Value.XvaStreamId == xvaStreamId).Value;
            if (stream == null)
            {
                await _xvaConnectionManager.StopCameraStreamAsync(xvaId, xvaStreamId);
                return;
            }

            await StopStreamAsync(stream.XdsStreamId);
        }
        finally
        {
            // Runs even after early returns and exceptions, so the key is always released for
            // later batches.
            _cameraStreamBuffer.Unblock(xvaId, xvaStreamId);
        }
    }

    private async Task SendContainerAsync(CameraStreamContext streamContext, List<Mp4Container> containers)
    {
        // Containers go out uncompressed, labelled with the client-facing XdsStreamId rather than
        // the XVA's id.
        var cameraMuxMessage = new ContainerMessage {
            StreamId = streamContext.XdsStreamId, Containers = containers, CompressionLevel = System.IO.Compression.CompressionLevel.NoCompression
        };
        cameraMuxMessage.Priority = MessageHeader.MessagePriority.Immediate;
        var stream = cameraMuxMessage.Serialize();
        // Only WebSocket connections receive containers; for any other connection type the batch
        // is dropped without a log entry.
        if (streamContext.Connection is WebSocketConnection connection)
        {
            try
            {
                connection.Send(stream, (int)stream.Position);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("{0}: Error sending to {1}: {2}", connection, connection.RemoteEndPointAsString, e.Message);
                // A send failure closes the client connection; the stream entry itself is not
                // removed here.
                connection.Close();
            }
        }
    }

    private async Task StopStreamAsync(int xdsStreamId)
    {
        // Removing the entry before the XVA call makes repeated stops harmless: a second call for
        // the same id only logs a warning and sends no further stop request.
        if (!_activeStreams.TryRemove(xdsStreamId, out var streamContext))
        {
            _log.WarnFormat("Can't stop stream XDS#{0}, stream not found in active sessions", xdsStreamId);
            return;
        }

        await _xvaConnectionManager.StopCameraStreamAsync(streamContext.Xva.ComponentId, streamContext.XvaStreamId);
    }
}
