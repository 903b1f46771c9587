/*
 * Wraps a BasicRtspStreamSession whose RTSP address comes from an IRtspUriProvider, so that stream
 * parameters can be changed by tearing down the inner session and building a new one. SetUpAsync
 * resolves the URI and sets up a fresh inner session. PlayAsync starts that session and launches a
 * background loop that copies each Mp4Container from the inner channel into this session's own
 * channel, so consumers keep reading one ContainerChannel across rebuilds. A cancellation source
 * created in PlayAsync and cancelled in StopStreamAsync ends the loop. Calls must go SetUpAsync,
 * then PlayAsync; ChangeStreamParametersAsync repeats stop, dispose, set up and play.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using System.Net;
using System.Threading.Channels;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation
{
    public class AdaptiveRtspStreamSession : IAdaptiveStreamSession
    {
        private readonly ILogger<AdaptiveRtspStreamSession> _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IRtspUriProvider _uriProvider;
        private readonly NetworkCredential? _credential;

        private BasicRtspStreamSession? _basicRtspStreamSession;
        /// <summary>
        /// Passed to the URI provider on every SetUpAsync; ChangeStreamParametersAsync replaces it
        /// before rebuilding, so the new URI reflects the new parameters.
        /// </summary>
        private StreamParameters? _streamParameters;
        /// <summary>
        /// Exists only between PlayAsync and the next stop; the forwarding loop treats a null or
        /// cancelled source as the signal to exit.
        /// </summary>
        private CancellationTokenSource? _connectionCancellationTokenSource;

        public StreamStatus Status { get; set; }

        public int StreamId { get; set; }

        /// <summary>
        /// Created once and never replaced, so readers are unaffected when the inner session and
        /// its own channel are swapped out.
        /// </summary>
        public Channel<Mp4Container> ContainerChannel { get; }

        public EventHandler<RtspError>? OnFatalError { get; set; }

        public AdaptiveRtspStreamSession(
            ILogger<AdaptiveRtspStreamSession> logger,
            ILoggerFactory loggerFactory,
            IRtspUriProvider uriProvider,
            NetworkCredential? credential,
            StreamParameters? streamParameters
            )
        {
            _logger = logger;
            _loggerFactory = loggerFactory;
            _uriProvider = uriProvider;
            _credential = credential;
            _streamParameters = streamParameters;
            Status = StreamStatus.Idle;
            ContainerChannel = Channel.CreateUnbounded<Mp4Container>();
        }

        public async Task SetUpAsync(StreamSetupResult streamSetupResult)
        {
            _logger.LogDebug("Fetching stream URI for adaptive stream XVA#{StreamId} using {Provider} and stream parameters: {StreamParameters}", StreamId, _uriProvider.GetType().Name, _streamParameters);
            // A null URI ends setup with an IOException; no inner session is created and Status is
            // not changed.
            var uri = await _uriProvider.GetStreamUriAsync(_streamParameters);
            if (uri == null)
            {
                _logger.LogWarning("Could not retrieve URI using URI provider {Provider}", _uriProvider.GetType().Name);
                throw new IOException($"Could not retrieve URI using URI provider {_uriProvider.GetType().Name}");
            }

            _logger.LogDebug("Setting up adaptive stream XVA#{StreamId} using stream URI: {StreamUri}", StreamId, uri);
            // Each call builds a new inner session and overwrites the field, so the previous one
            // must already be disposed, as ChangeStreamParametersAsync does. The inner session
            // gets the same StreamId so both log the same id.
            _basicRtspStreamSession = new BasicRtspStreamSession(_loggerFactory.CreateLogger<BasicRtspStreamSession>(), uri.ToString(), _credential)
            {
                StreamId = StreamId
            };

            await _basicRtspStreamSession.SetUpAsync(streamSetupResult);
            // Ready is set only after the inner setup returns; if it throws, the exception
            // propagates and Status keeps its earlier value.
            Status = StreamStatus.Ready;
        }

        public async Task PlayAsync()
        {
            _logger.LogInformation("Playing adaptive stream XVA#{StreamId}", StreamId);
            // Without a prior successful SetUpAsync there is no inner session, so the call logs
            // and does nothing else.
            if (_basicRtspStreamSession != null)
            {
                // The inner PlayAsync task completes on the first H.264 I-frame, so Streaming
                // status and forwarding begin only once video has arrived; if it faults or is
                // cancelled, the exception propagates and no loop starts.
                await _basicRtspStreamSession.PlayAsync();
                Status = StreamStatus.Streaming;
                _connectionCancellationTokenSource = new CancellationTokenSource();
                // The token only stops the task from starting if already cancelled; the loop
                // itself polls the source. The task is not awaited, so its errors are handled
                // inside ForwardContainers.
                _ = Task.Run(ForwardContainers, _connectionCancellationTokenSource.Token);
            }
        }

        private async Task ForwardContainers()
        {
            try
            {
                // The field is read on each pass; once StopStreamAsync sets it to null, the
                // comparison with false fails and the loop ends.
                while (_connectionCancellationTokenSource?.IsCancellationRequested == false)
                {
                    if (_basicRtspStreamSession != null)
                    {
                        // Waits for the inner session's next container; cancellation surfaces here
                        // as OperationCanceledException, caught below.
                        var container = await _basicRtspStreamSession.ContainerChannel.Reader.ReadAsync(_connectionCancellationTokenSource.Token);
                        _logger.LogTrace("Forwarding Mp4Container {Id} - Encoding: {Encoding}, Size: {Size}", container.ContainerId, container.Encoding, container.Data.Length);
                        await ContainerChannel.Writer.WriteAsync(container, _connectionCancellationTokenSource.Token);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("Adaptive stream cancelled, stopping forwarding of containers");
            }
            catch (Exception ex)
            {
                // Any other error ends forwarding with only a warning; nothing restarts the loop
                // until PlayAsync is called again.
                _logger.LogWarning(ex, "Exception occurred when forwarding containers from basic stream to adaptive stream");
            }
        }

        public async Task StopAsync()
        {
            _logger.LogDebug("Stopping {StreamType} XVA#{StreamId}", nameof(AdaptiveRtspStreamSession), StreamId);
            await StopStreamAsync();
        }

        public async Task ChangeStreamParametersAsync(StreamParameters? streamParameters)
        {
            // Null parameters are rejected before the stored value is touched, so the current
            // parameters stay in force.
            if (streamParameters == null)
            {
                _logger.LogWarning("Can't change stream parameters, parameters supplied were null");
                return;
            }

            _logger.LogDebug("Changing stream parameters to {Width}x{Height}", streamParameters.Resolution.Width, streamParameters.Resolution.Height);
            // Stored even when no inner session exists, so a later SetUpAsync uses them.
            _streamParameters = streamParameters;

            if (_basicRtspStreamSession == null)
            {
                _logger.LogWarning("Can't change stream parameters, stream not active");
                return;
            }
            
            await StopStreamAsync();
            await _basicRtspStreamSession.DisposeAsync();
            // A fresh StreamSetupResult is used, so connection events from the rebuild are not
            // added to any result the original caller holds.
            await SetUpAsync(new StreamSetupResult());
            await PlayAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await StopStreamAsync();
            if (_basicRtspStreamSession != null)
            {
                await _basicRtspStreamSession.DisposeAsync();
            }
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            // Blocks the calling thread until the asynchronous stop finishes.
            StopStreamAsync().Wait();
            _basicRtspStreamSession?.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels forwarding before stopping the inner session, so the loop stops reading before
        /// the inner channel's producer shuts down. Status becomes TearingDown even when nothing
        /// was playing.
        /// </summary>
        private async Task StopStreamAsync()
        {
            Status = StreamStatus.TearingDown;
            if (_connectionCancellationTokenSource != null)
            {
                await _connectionCancellationTokenSource.CancelAsync();
                _connectionCancellationTokenSource.Dispose();
                _connectionCancellationTokenSource = null;
            }

            if (_basicRtspStreamSession != null)
            {
                await _basicRtspStreamSession.StopAsync();
            }
        }
    }
}
