/*
 * Connects to an RTSP source with RtspClientSharp, receives H.264 video frames, muxes each into
 * MP4 output through Mp4Muxer and writes the resulting Mp4Container objects to an unbounded
 * channel. SetUpAsync connects and records the outcome in the StreamSetupResult. PlayAsync starts
 * a background receive loop and returns a task that completes when the first I-frame arrives.
 * Frames are handled in the client's FrameReceived callback, which drops P-frames until an I-frame
 * has been muxed, so output begins with SPS/PPS data. Status, the cancellation source and two
 * TaskCompletionSources are shared between callers, the callback and the loop; StopAsync waits for
 * the loop only if the session was streaming.
 */
using RtspClientSharp;
using RtspClientSharp.RawFrames;
using RtspClientSharp.RawFrames.Video;
using RtspClientSharp.Rtsp;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;
using System.Net;
using System.Security.Authentication;
using System.Threading.Channels;
using RTSP_Client = RtspClientSharp.RtspClient;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation
{
    public class BasicRtspStreamSession : IStreamSession
	{
		private readonly ILogger _logger;
		private readonly NetworkCredential? _credential;

		/// <summary>
		/// Gate for P-frames; set by the first I-frame and reset by StopAsync, DisposeAsync and
		/// Dispose, so a replayed stream must again begin with an I-frame.
		/// </summary>
		private bool _receivedFirstIFrame;
		private readonly Mp4Muxer _muxer;
		private readonly Mp4Track _videoTrack;
		private readonly string _rtspUri;

		private CancellationTokenSource? _connectionCancellationTokenSource;
		private RTSP_Client? _rtspClient;

		/// <summary>
		/// Last container id handed out; see GetNextContainerId for the wrap rule.
		/// </summary>
		private int _containerId;
		/// <summary>
		/// Completed by the first I-frame, faulted by an MJPEG frame while pending, and cancelled
		/// by StopAsync or disposal if still pending.
		/// </summary>
		private TaskCompletionSource? _playTaskCompletionSource;
		/// <summary>
		/// Completed when the receive loop exits; StopAsync awaits it to know the loop has
		/// finished.
		/// </summary>
		private TaskCompletionSource? _stopTaskCompletionSource;
		
		public BasicRtspStreamSession(ILogger<BasicRtspStreamSession> logger, string rtspStreamRtspUri, NetworkCredential? credentials = null)
		{
			_logger = logger;
			_rtspUri = rtspStreamRtspUri;
			_credential = credentials;
			Status = StreamStatus.Idle;
			ContainerChannel = Channel.CreateUnbounded<Mp4Container>();
			_muxer = new Mp4Muxer();
			// The single track every muxed frame is written to; muxer and track live as long as
			// the session and are not reset by StopAsync.
			_videoTrack = _muxer.AddVideoTrack(30, 0u);
        }

		public StreamStatus Status { get; set; }

		public int StreamId { get; set; }

        public Channel<Mp4Container> ContainerChannel { get; }

        public EventHandler<RtspError>? OnFatalError { get; set; }

        public async Task SetUpAsync(StreamSetupResult streamSetupResult)
        {
			_logger.LogInformation("Setting up basic RTSP stream XVA#{StreamId} for {Uri}", StreamId, _rtspUri);

			// Used for the connect call; PlayAsync replaces it with its own source for the receive
			// loop.
			_connectionCancellationTokenSource = new CancellationTokenSource();
			_stopTaskCompletionSource = new TaskCompletionSource();

			var uri = new Uri(_rtspUri);

			var connectionParameters = _credential == null
				? new ConnectionParameters(uri)
				: new ConnectionParameters(uri, _credential);

			// Only video is requested, which is why audio frames are ignored below.
			connectionParameters.RequiredTracks = RequiredTracks.Video;

			_rtspClient = new RTSP_Client(connectionParameters);
            // The async lambda becomes an async void handler, so the client does not await frame
            // processing; the processing methods catch their own exceptions.
            _rtspClient.FrameReceived += async (_, currentFrame) =>
            {
                await OnFrameReceived(currentFrame);
            };

			_logger.LogDebug("Connecting to {Uri}", uri);
			try
			{
				// The success event and Ready status are recorded only if the connect call returns
				// without throwing.
				await _rtspClient.ConnectAsync(_connectionCancellationTokenSource.Token);
                streamSetupResult.AddEvent(StreamSetupEventCode.RtpStreamConnectSuccess);
                Status = StreamStatus.Ready;
				_logger.LogDebug("Successfully connected to {Uri} for stream XVA#{StreamId}", uri, StreamId);

            }
            catch (InvalidCredentialException)
            {
                // Credential failures get their own event code; every other exception falls to the
                // general handler and is recorded as a connect failure. Both rethrow, leaving
                // Status unchanged.
                _logger.LogWarning("Invalid credentials for RTSP stream XVA#{StreamId}", StreamId);
				streamSetupResult.AddEvent(StreamSetupEventCode.RtpStreamAuthenticateFail);
                throw;
			}
            catch (Exception ex)
			{
				_logger.LogError(ex, "Error establishing RTSP connection to {Uri} for stream XVA#{StreamId}", _rtspUri, StreamId);
				streamSetupResult.AddEvent(StreamSetupEventCode.RtpStreamConnectFail);
				throw;
            }
        }

		private async Task OnFrameReceived(RawFrame currentFrame)
		{
			_logger.LogTrace("Received frame from stream: {FrameType} {FrameTimeStamp} {FrameSize}", currentFrame.Type.ToString(), currentFrame.Timestamp.ToString("O"), currentFrame.FrameSegment.Count);

            // Audio frames are dropped; any type other than video or audio is logged and dropped.
            switch (currentFrame.Type)
            {
                case FrameType.Video:
                    await ProcessVideoFrame(currentFrame);
                    break;
                case FrameType.Audio:
                    //Not used
                    break;
                default:
                    _logger.LogWarning("Received unknown frame type: {FrameType}", currentFrame.Type);
                    break;
            }
        }

        private async Task ProcessVideoFrame(RawFrame currentFrame)
        {
            switch (currentFrame)
            {
                case RawH264Frame h264Frame:
                    await ProcessH264Frame(h264Frame);
                    break;
                // MJPEG fails the play task only while it is still pending; afterwards, and for
                // any video format other than H.264, frames are ignored.
                case RawJpegFrame _ when _playTaskCompletionSource?.Task.IsCompleted == false:
                    _playTaskCompletionSource?.SetException(new NotSupportedException("Received unsupported media from RTSP stream: MJPEG"));
                    break;
            }
        }

        private async Task ProcessH264Frame(RawH264Frame frame)
        {
            switch (frame)
            {
                case RawH264IFrame rawH264IFrame:
                    await ProcessRawH264IFrame(rawH264IFrame);
                    break;
                case RawH264PFrame rawH264PFrame:
                    await ProcessRawH264PFrame(rawH264PFrame);
                    break;
            }
        }

		private async Task ProcessRawH264IFrame(RawH264IFrame frame)
		{ 
			//Initial I-Frame indicates the start of the rtsp stream and that no more setup should be required
			if (!_receivedFirstIFrame)
			{
				// The first I-frame releases callers awaiting PlayAsync; the source is cleared so
				// later I-frames do not try to complete it a second time, which would throw.
				_receivedFirstIFrame = true;
                _playTaskCompletionSource?.SetResult();
                _playTaskCompletionSource = null;
            }

			try
			{
                if (_connectionCancellationTokenSource?.IsCancellationRequested == false)
				{
                    // SPS/PPS data goes first and the picture data second, so each I-frame
                    // container carries the parameter sets needed to start decoding.
                    var infoSegment = new List<byte[]> { frame.SpsPpsSegment.ToArray(), frame.FrameSegment.ToArray() };
					var mp4Container = await MuxFrameAsync(infoSegment, VideoFrameEncoding.H264IFrame);
					
					_logger.LogTrace("Forwarding IFrame {Id} - Encoding: {Encoding}, Size: {Size}", mp4Container.ContainerId, mp4Container.Encoding, mp4Container.Data.Length);
					// The channel is unbounded, so the write does not wait for readers; a
					// cancelled token raises OperationCanceledException, logged below.
					await ContainerChannel.Writer.WriteAsync(mp4Container, _connectionCancellationTokenSource.Token);
				}
			}
			catch (OperationCanceledException)
			{
				_logger.LogDebug("Interrupted while processing I-Frame");
			}
			catch (ObjectDisposedException)
			{
				_logger.LogWarning("Processing I-Frame for a stream that was teared down");
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Exception occurred when processing I-Frame");
			}
		}

		private async Task ProcessRawH264PFrame(RawH264PFrame frame)
		{
			// P-frames arriving before the first I-frame, or after a stop reset the gate, are
			// dropped and never reach the muxer.
			if (!_receivedFirstIFrame)
			{
				_logger.LogWarning("Received P-frame before initial I-Frame was sent");
				return;
			}

			try
			{
                var infoSegment = new List<byte[]> { frame.FrameSegment.ToArray() };
                // Unlike the I-frame path, the frame is muxed and given an id before cancellation
                // is checked, so a frame arriving during teardown still advances the muxer and the
                // id counter.
                var mp4Container = await MuxFrameAsync(infoSegment, VideoFrameEncoding.H264PFrame);
				_logger.LogTrace("Forwarding PFrame {Id} - Encoding: {Encoding}, Size: {Size}", mp4Container.ContainerId, mp4Container.Encoding, mp4Container.Data.Length);

				if (_connectionCancellationTokenSource?.IsCancellationRequested == false)
				{
					await ContainerChannel.Writer.WriteAsync(mp4Container, _connectionCancellationTokenSource.Token);
				}

			}
			catch (OperationCanceledException)
			{
				_logger.LogDebug("Interrupted while processing P-Frame");
			}
			catch (ObjectDisposedException)
			{
				_logger.LogDebug("Processing I-Frame for a stream that was teared down");
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Exception occurred when processing P-Frame");
			}
		}

		/// <summary>
		/// Writes every segment to the video track, then flushes the muxer into a new MemoryStream;
		/// whatever the muxer emits on that flush becomes one container tagged with the given
		/// encoding and the next id.
		/// </summary>
		private async Task<Mp4Container> MuxFrameAsync(List<byte[]> segments, VideoFrameEncoding encoding)
		{
			foreach (var segment in segments)
			{
				_videoTrack?.Write(segment, 0, segment.Length);
			}

            await using var frameStream = new MemoryStream();
			_muxer?.Flush(frameStream);
			var containerId = GetNextContainerId();
			var container = new Mp4Container(frameStream.ToArray(), encoding, containerId);
			return container;
		}

		/// <summary>
		/// Streaming returns a completed task with a warning; any status other than Ready raises
		/// OnFatalError and also returns a completed task, so the caller gets no exception. Only
		/// from Ready does the receive loop start.
		/// </summary>
		public Task PlayAsync()
		{
			if (Status == StreamStatus.Streaming)
			{
				_logger.LogWarning("Tried to play an already playing stream");
                return Task.CompletedTask;
			}

			if (Status != StreamStatus.Ready)
			{
				MakeFatalError("Play called before stream was set up");
				return Task.CompletedTask;
			}

			_connectionCancellationTokenSource = new CancellationTokenSource();
            _playTaskCompletionSource = new TaskCompletionSource();
            _ = Task.Run(StartReceivingRtpPacketsAsync, _connectionCancellationTokenSource.Token);

            // Status is Streaming before any frame arrives; the returned task stays pending until
            // the first I-frame.
            Status = StreamStatus.Streaming;
            return _playTaskCompletionSource.Task;
        }

        private async Task StartReceivingRtpPacketsAsync()
        {
			// After an RtspClientException the loop logs and calls ReceiveAsync again; any other
			// exception raises OnFatalError and exits. Cancellation ends it because the source is
			// then cancelled or already null.
			while (_connectionCancellationTokenSource?.IsCancellationRequested == false)
			{
				try
				{
					if (_rtspClient != null)
					{
						_logger.LogInformation("Receiving frames for stream XVA#{StreamId}", StreamId);
						await _rtspClient.ReceiveAsync(_connectionCancellationTokenSource.Token);
					}
				}
				catch (OperationCanceledException)
				{
					_logger.LogDebug("Receiving RTP for stream XVA#{StreamId} has been cancelled", StreamId);
				}
				catch (RtspClientException ex)
				{
					_logger.LogWarning(ex, "Receiving RTP for stream XVA#{StreamId} encountered an RTSP client error", StreamId);
				}
				catch (Exception ex)
				{
					MakeFatalError("Receive operation encountered an error", ex);
					break;
				}
			}

			// Signals the end of the loop whatever the cause, releasing a StopAsync waiting on it.
			_stopTaskCompletionSource?.SetResult();
        }

		private void MakeFatalError(string message, Exception? exception = null)
		{
			_logger.LogError(exception, "Fatal error occurred for stream XVA#{StreamId}: {Message}", StreamId, message);
			// Subscribers receive this session as sender with the message and any exception.
			OnFatalError?.Invoke(this, new RtspError(message, exception));
		}

		/// <summary>
		/// Ids run 1 to int.MaxValue and then restart at 1: at int.MaxValue the counter is reset to
		/// 0 and incremented, so 0 and negative ids never occur.
		/// </summary>
		private int GetNextContainerId()
		{
			if (_containerId == int.MaxValue)
				_containerId = 0;

			return ++_containerId;
		}

		public async Task StopAsync()
		{
			// Captured before Status changes: only a streaming session has a receive loop that
			// will complete the stop source, so awaiting it otherwise would wait forever.
			var wasStreaming = Status == StreamStatus.Streaming;
			Status = StreamStatus.TearingDown;

			_receivedFirstIFrame = false;

			if (_connectionCancellationTokenSource != null)
			{
                await _connectionCancellationTokenSource.CancelAsync();
                _connectionCancellationTokenSource.Dispose();
                _connectionCancellationTokenSource = null;
			}

			// A pending play task is cancelled so callers still awaiting PlayAsync are released.
			if (_playTaskCompletionSource != null)
			{
				if (!_playTaskCompletionSource.Task.IsCompleted)
					_playTaskCompletionSource.SetCanceled();

				_playTaskCompletionSource = null;
			}

			// The client is disposed after the token is cancelled, so the receive loop sees
			// cancellation before it sees a disposed client.
			_rtspClient?.Dispose();

			if (_stopTaskCompletionSource != null && wasStreaming)
				await _stopTaskCompletionSource.Task;

		}

		/// <summary>
		/// Same teardown as StopAsync, except that a pending stop task is cancelled rather than
		/// awaited, so disposal does not wait for the receive loop.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
			Status = StreamStatus.TearingDown;
            _receivedFirstIFrame = false;

			if (_connectionCancellationTokenSource != null)
			{
                await _connectionCancellationTokenSource.CancelAsync();
                _connectionCancellationTokenSource.Dispose();
                _connectionCancellationTokenSource = null;
			}

			if (_playTaskCompletionSource != null)
			{
				if (!_playTaskCompletionSource.Task.IsCompleted)
					_playTaskCompletionSource.SetCanceled();

				_playTaskCompletionSource = null;
			}

			if (_stopTaskCompletionSource != null)
			{
				if (!_stopTaskCompletionSource.Task.IsCompleted)
					_stopTaskCompletionSource.SetCanceled();

				_stopTaskCompletionSource = null;
			}

			_rtspClient?.Dispose();
			GC.SuppressFinalize(this);
        }

		/// <summary>
		/// Synchronous form of DisposeAsync, using Cancel instead of CancelAsync.
		/// </summary>
		public void Dispose()
		{
			Status = StreamStatus.TearingDown;
			_receivedFirstIFrame = false;

			if (_connectionCancellationTokenSource != null)
			{
                _connectionCancellationTokenSource.Cancel();
                _connectionCancellationTokenSource.Dispose();
                _connectionCancellationTokenSource = null;
			}

			if (_playTaskCompletionSource != null)
			{
				if (!_playTaskCompletionSource.Task.IsCompleted)
					_playTaskCompletionSource.SetCanceled();

				_playTaskCompletionSource = null;
			}

			if (_stopTaskCompletionSource != null)
			{
				if (!_stopTaskCompletionSource.Task.IsCompleted)
					_stopTaskCompletionSource.SetCanceled();

				_stopTaskCompletionSource = null;
			}

			_rtspClient?.Dispose();
			GC.SuppressFinalize(this);
        }
    }
}
