/*
 * Runs one RTSP media request and forwards its video to the Xds channel as numbered frame
 * messages. SetUpAsync builds the RTSP client, wires its events and connects over TCP. It then
 * waits on a task completion source that is settled elsewhere: setup completion succeeds it, while
 * a stop before completion, an unsupported video type or a failed connect faults it. The
 * new-video-stream event picks a frame processor by stream type. Each later video data event runs
 * frames through that processor, stamps the stream and frame ids, and sends them. Play must follow
 * setup, and StopAsync and Dispose cancel any pending setup before stopping the client.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using System.Net;
using Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing;
using SharpRTSPClient;
using SharpRTSPClient.Events;
using SharpRTSPClient.Logging;
using SharpRTSPClient.Payloads;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;

/// <summary>
/// Stream session that wraps <see cref="RtspClient"/>, using it to execute a media streaming request.
/// </summary>
public sealed class SharpRtspStreamSession : IAdaptiveStreamSession
{
    /// <summary>
    /// Static, so one lock serialises frame id increments across every session, although each
    /// session keeps its own counter.
    /// </summary>
    private static readonly object FrameIdLock = new();

    private readonly ILogger<SharpRtspStreamSession> _logger;
    private readonly XdsConnectionContext _xdsConnection;
    private readonly StreamParameters _streamParameters;

    private readonly NetworkCredential _credentials;
    private RtspClient _rtspClient;
    private string _audioStreamType;
    private FrameEncoding _videoEncoding;
    private IVideoFrameProcessor _videoFrameProcessor;
    /// <summary>
    /// Incremented before use, so the first frame sent gets id 1.
    /// </summary>
    private uint _frameId = 0;
    /// <summary>
    /// Created again by each SetUpAsync call. It is settled by the client callbacks or by the
    /// connect check, and set to null when a pending setup is cancelled.
    /// </summary>
    private TaskCompletionSource _setupTaskCompletionSource;


    /// <inheritdoc/>
    public byte StreamId { get; set; }

    /// <inheritdoc/>
    public StreamStatus Status { get; set; }

    /// <inheritdoc/>
    public EventHandler<RtspError> OnFatalError { get; set; }

    /// <inheritdoc/>
    public IRtspUriProvider RtspUriProvider { get; set; }

    /// <summary>
    /// Create a new <see cref="SharpRtspStreamSession"/> instance.
    /// </summary>
    /// <param name="logger">The logger to use for logging</param>
    /// <param name="xdsConnection">The Xds connection</param>
    /// <param name="streamParameters">The media streaming request parameters</param>
    /// <param name="rtspUriProvider">A provider object that retrieves the URI for the RTSP stream</param>
    /// <param name="credentials">The optional network credentials to use when connecting to the stream</param>
    public SharpRtspStreamSession(ILogger<SharpRtspStreamSession> logger,
        XdsConnectionContext xdsConnection, StreamParameters streamParameters, IRtspUriProvider rtspUriProvider, NetworkCredential credentials = null)
    {
        _logger = logger;
        _xdsConnection = xdsConnection;
        _streamParameters = streamParameters;
        _credentials = credentials;
        RtspUriProvider = rtspUriProvider;
    }

    /// <inheritdoc/>
    public async Task SetUpAsync(StreamSetupResult streamSetupResult)
    {
        _setupTaskCompletionSource = new TaskCompletionSource();

        _logger.LogInformation("Setting up RTSP client for stream {StreamId}", StreamId);

        _rtspClient = new RtspClient();
        // Playback does not start on its own here, which leaves the caller to call Play after
        // setup succeeds.
        _rtspClient.AutoPlay = false;
        _rtspClient.NewAudioStream += OnRtspClientNewAudioStream;
        _rtspClient.NewVideoStream += OnRtspClientNewVideoStream;
        _rtspClient.ReceivedAudioData += OnRtspClientReceivedAudioData;
        _rtspClient.ReceivedVideoData += OnRtspClientReceivedVideoData;
        // Acts only while setup is still pending, so a stop after setup has finished is not
        // handled here. It records why setup failed and then faults the setup task.
        _rtspClient.Stopped += (sender, stoppedEventArgs) =>
        {
            if (_setupTaskCompletionSource?.Task.IsCompleted is false)
            {
                IOException exception;
                switch (stoppedEventArgs.Reason)
                {
                    case StoppedReason.AuthenticationFailed:
                        _logger.LogError("Failed to authenticate, stopping RTSP stream session");
                        streamSetupResult.AddEvent(StreamSetupEventCode.NOT_AUTHORISED);
                        break;
                    default:
                        _logger.LogError("Failed to connect, stopping RTSP stream session");
                        streamSetupResult.AddEvent(StreamSetupEventCode.CONNECTION_FAILED);
                        break;
                }

                exception = new IOException("Failed to connect to RTSP server");
                _setupTaskCompletionSource.SetException(exception);
            }
        };
        _rtspClient.SetupMessageCompleted += (o, _) =>
        {
            _logger.LogInformation("Setup complete for stream {StreamId}", StreamId);
            // _videoEncoding is set by CreateVideoFrameProcessor when the video stream is
            // announced; if none was announced, it keeps its default enum value.
            streamSetupResult.VideoEncoding = _videoEncoding;
            // The task may already have faulted or been cancelled, for example when an
            // unsupported stream type set an exception first; in that case nothing changes.
            _setupTaskCompletionSource?.TrySetResult();
        };

        // These sinks belong to the library's static Log class, so the session that was set up
        // most recently receives the library's log output. Debug messages are sent to the trace
        // level.
        Log.SinkTrace = (message, exception) => _logger.LogTrace(exception, message);
        Log.SinkDebug = (message, exception) => _logger.LogTrace(exception, message);
        Log.SinkInfo = (message, exception) => _logger.LogInformation(exception, message);
        Log.SinkWarn = (message, exception) => _logger.LogWarning(exception, message);
        Log.SinkError = (message, exception) => _logger.LogError(exception, message);

        var rtspServerUri = await RtspUriProvider.GetStreamUriAsync(_streamParameters);

        _logger.LogInformation("Connecting to RTSP server at {Uri} for stream XVA#{StreamId}", rtspServerUri, StreamId);

        _rtspClient.Connect(
            rtspServerUri,  // RTSP server URI, for example: "rtsp://192.168.1.200:7554/bunny"
            RtpTransport.TCP,  // RTP over TCP (recommended)
            userName: _credentials?.UserName,  // RTSP server username (if needed)
            password: _credentials?.Password // RTSP server password (if needed)
            );

        // A failed connect faults the setup task here. RTSP_CONNECT_SUCCESS is recorded only
        // otherwise, and the await rethrows the IOException.
        if (_rtspClient.StreamingFinished())
        {
            _logger.LogWarning("Failed to connect to RTSP server at {Uri} for stream XVA#{StreamId}", rtspServerUri, StreamId);
            var exception = new IOException("Failed to connect to RTSP server");
            _setupTaskCompletionSource.SetException(exception);
        }
        else
        {
            streamSetupResult.AddEvent(StreamSetupEventCode.RTSP_CONNECT_SUCCESS);
        }

        // On failure this rethrows the stored exception, and if StopAsync or Dispose cancels setup
        // while it is awaited, it throws a cancellation exception.
        await _setupTaskCompletionSource.Task;
    }

    private void OnRtspClientNewAudioStream(object sender, NewStreamEventArgs newStreamEventArgs)
    {
        var streamType = newStreamEventArgs.StreamType;
        // Kept only so that audio trace logging can name the stream type; audio frames are never
        // forwarded.
        _audioStreamType = streamType;

        switch (streamType)
        {
            case "AAC":
                break;
            case "OPUS":
                break;
        }
    }

    private void OnRtspClientNewVideoStream(object sender, NewStreamEventArgs newStreamEventArgs)
    {
        _logger.LogInformation("New {StreamType} stream started for stream {StreamId}", newStreamEventArgs.StreamType, StreamId);

        var configurationData = newStreamEventArgs.StreamConfigurationData;
        _videoFrameProcessor = CreateVideoFrameProcessor(newStreamEventArgs.StreamType, configurationData);
    }

    /// <summary>
    /// For H264, the `as` cast gives null when the configuration is of another type, and the
    /// processor then uses empty SPS and PPS. An unsupported type faults setup and returns null, so
    /// any video data that arrives later stops the client.
    /// </summary>
    private IVideoFrameProcessor CreateVideoFrameProcessor(string streamType, IStreamConfigurationData streamConfigurationData)
    {
        switch (streamType)
        {
            case "H264":
                _videoEncoding = FrameEncoding.H264;
                return new H264VideoFrameProcessor(streamConfigurationData as H264StreamConfigurationData);
            case "JPEG":
                _videoEncoding = FrameEncoding.MJPEG;
                return new MjpegVideoFrameProcessor();
            default:
                _logger.LogWarning("RTSP stream type for stream {StreamId} is {StreamType} which is not supported", StreamId, streamType);
                var exception = new NotSupportedException();
                _setupTaskCompletionSource?.SetException(exception);
                return default;
        }
    }

    private void OnRtspClientReceivedAudioData(object sender, SimpleDataEventArgs simpleDataEventArgs)
    {
        try
        {
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                var frameSummary =
                        string.Join(",", simpleDataEventArgs.Data.Select(f => $"{f.Length}"));
                _logger.LogTrace(
                    "Received {FrameCount} {StreamType} audio frame(s) of length(s) {FrameLengths} for stream {StreamId}",
                    simpleDataEventArgs.Data.Count(), _audioStreamType, frameSummary, StreamId);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error processing audio frame");
        }
    }

    /// <summary>
    /// async void because it is an event handler; every exception is caught and logged here rather
    /// than escaping into the client's event-raising code.
    /// </summary>
    private async void OnRtspClientReceivedVideoData(object sender, SimpleDataEventArgs simpleDataEventArgs)
    {
        try
        {
            if (_logger.IsEnabled(LogLevel.Trace))
            {
                var frameSummary =
                        string.Join(",", simpleDataEventArgs.Data.Select(f => $"{f.Length}"));
                _logger.LogTrace(
                    "Received {FrameCount} {StreamType} video frame(s) of length(s) {FrameLengths} for stream {StreamId}",
                    simpleDataEventArgs.Data.Count(), _videoEncoding, frameSummary, StreamId);
            }

            // Reached when no video stream was announced or its type was unsupported.
            if (_videoFrameProcessor is null)
            {
                _logger.LogError("Received video frame when no video frame processor is registered");
                _rtspClient?.Stop();
                return;
            }

            // Ensure comm connection is still healthy. If not, stop the stream.
            if (!_xdsConnection.CommConnection.DataLink.IsConnected)
            {
                _logger.LogWarning("Comm connection broken, stopping stream");
                await StopAsync();
                return;
            }

            // Materialising the lazy sequence means each frame goes through the processor exactly
            // once, and all frames in the batch are processed before any is sent.
            var streamFrameMessages = _videoFrameProcessor.ProcessVideoFrames(simpleDataEventArgs).ToList();
            foreach (var streamFrameMessage in streamFrameMessages)
            {
                streamFrameMessage.StreamId = StreamId;
                // Ids follow send order within a batch. For example, a batch of three frames after
                // id 7 gets ids 8, 9 and 10.
                streamFrameMessage.Id = GetNextFrameId();
                await _xdsConnection.Channel.SendFrameAsync(streamFrameMessage);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error processing video frame");
        }
    }

    private uint GetNextFrameId()
    {
        lock (FrameIdLock)
        {
            _frameId++;
            return _frameId;
        }
    }

    /// <inheritdoc/>
    public void Play()
    {
        _logger.LogInformation("Playing stream {StreamId}", StreamId);
        // SetUpAsync creates the client, so calling Play before it throws instead of silently
        // doing nothing.
        if (_rtspClient == null)
        {
            throw new InvalidOperationException("Play was called before RTSP client was initialized");
        }
        _rtspClient.Play();
    }

    /// <inheritdoc/>
    public Task StopAsync()
    {
        // The work is synchronous; the completed task only satisfies the async interface.
        _logger.LogInformation("Stopping stream {StreamId}", StreamId);
        CancelStreamSetupTask();
        _rtspClient?.Stop();
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task ChangeStreamParametersAsync(StreamParameters streamParameters)
    {
        return Task.CompletedTask;
    }

    private void CancelStreamSetupTask()
    {
        // Only a pending setup is cancelled. Clearing the field afterwards makes a second call, or
        // a later Stopped event, skip the setup task.
        if (_setupTaskCompletionSource?.Task.IsCompleted is false)
        {
            _setupTaskCompletionSource.SetCanceled();
            _setupTaskCompletionSource = null;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // A pending setup is cancelled first, so a caller awaiting SetUpAsync is released before
        // the client is disposed.
        CancelStreamSetupTask();
        _rtspClient?.Dispose();
    }
}
