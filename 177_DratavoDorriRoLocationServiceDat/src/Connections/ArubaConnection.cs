/*
 * Keeps one WebSocket streaming connection open to a data provider's host and passes each received
 * payload to the message converter to parse and publish. Each ReceiveNext call starts a task that
 * first opens the socket and then reads until the socket stops being open. Opening exchanges the
 * provider's key for a token over HTTPS, connects, and retries with a fresh client on failure up
 * to the configured attempt count. After a read failure the client is rebuilt and reconnected and
 * the task completes, so the next ReceiveNext call resumes reading; read errors add up across
 * calls until they exceed the attempt count. Close marks the instance closed once, which also ends
 * any reconnect loop, and settings are re-read live through the options monitor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Nodes;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.WebSockets;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

/// <summary>
/// Only one ClientWebSocket is held at a time in _client. InitializeClient aborts and replaces it,
/// and every method reads the field again, so each later call uses the replacement.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "WebSocket manipulations are better tested by BDDs")]
internal sealed class ArubaConnection : IArubaConnection
{
    /// <summary>
    /// Sent as the Topic request header on every new client that InitializeClient creates.
    /// </summary>
    internal const string LocationTopic = "location";
    /// <summary>
    /// Not readonly because the OnChange callback replaces it, so new retry limits and delays apply
    /// without rebuilding the connection.
    /// </summary>
    private ConnectionSettings _settings;
    private readonly IArubaMessageConverter _converter;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<ArubaConnection> _logger;
    private readonly IDataAdapterTelemetry _telemetry;
    /// <summary>
    /// Holds read failures across ReceiveNext calls and is cleared after each published payload, so
    /// it counts failures since the last success.
    /// </summary>
    private readonly List<Exception> _receiveErrors = new();
    private ClientWebSocket _client;
    /// <summary>
    /// Set only by Close and never reset; OpenConnection checks it to stop retrying.
    /// </summary>
    private bool _isClosed;
    /// <summary>
    /// Recorded after each connect or close attempt; GetConnectionStatus reports this value rather
    /// than the live socket state.
    /// </summary>
    private bool _isConnected;
    /// <summary>
    /// The task from the latest ReceiveNext call; it resolves to this instance once the read cycle
    /// ends.
    /// </summary>
    public Task<IArubaConnection> Current { get; private set; }
    public string Host { get; }
    public DataProvider DataProvider { get; }

    public ArubaConnection(
        DataProvider dataProvider,
        IOptionsMonitor<ConnectionSettings> settings,
        IArubaMessageConverter converter,
        IHttpClientFactory httpClientFactory,
        ILogger<ArubaConnection> logger,
        IDataAdapterTelemetry telemetry)
    {
        _converter = converter;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _telemetry = telemetry;

        DataProvider = dataProvider;
        // Resolved once here; the token URI and the streaming URI are both built from it.
        Host = dataProvider.GetHost(logger);
        _settings = settings.CurrentValue;
        // The callback swaps the whole settings object, so a running retry loop reads the new
        // limits on its next check.
        settings.OnChange(s => _settings = s);

        // Creates the first client so that _client is non-null before any other method runs.
        InitializeClient();
    }

    public Task<IArubaConnection> ReceiveNext(CancellationToken stoppingToken)
    {
        // Each call starts a new open-then-read cycle and overwrites Current; the earlier task is
        // neither awaited nor cancelled here.
        Current = ReceiveInternal(stoppingToken);
        return Current;
    }

    public async Task Close(CancellationToken stoppingToken)
    {
        // A second Close refreshes the status and then throws, so callers must close only once.
        if (_isClosed)
        {
            _isConnected = _client.State == WebSocketState.Open;
            _logger.LogDebug(
                "Aruba connection to {Host} for DP {DataProviderId} is already closed",
                Host,
                DataProvider.Id);
            throw new InvalidOperationException("Connection is already closed");
        }

        // Set before the close handshake, so OpenConnection stops retrying even if closing fails
        // below.
        _isClosed = true;

        try
        {
            await CloseInternal(stoppingToken);
            _isConnected = _client.State == WebSocketState.Open;
        }
        catch (Exception ex)
        {
            // A failed close is logged and not rethrown, and the status then reads Disconnected.
            _isConnected = false;
            _logger.LogError(
                ex,
                "Aruba Web socket to {Host} for DP {DataProviderId} does not respond to close.",
                Host,
                DataProvider.Id);
        }
    }

    public Status GetConnectionStatus()
    {
        return _isConnected ? Status.Connected : Status.Disconnected;
    }

    private async Task CloseInternal(CancellationToken stoppingToken)
    {
        // The output close is awaited first. The state check below then decides
        // whether a full close handshake is still needed.
        await _client.CloseOutputAsync(
            WebSocketCloseStatus.NormalClosure,
            "ClosingConnection",
            stoppingToken);
        _logger.LogDebug(
            "Closing Aruba connection to {Host} for DP {DataProviderId}",
            Host,
            DataProvider.Id);

        if ((_client.State == WebSocketState.Open || _client.State == WebSocketState.CloseReceived)
            && !stoppingToken.IsCancellationRequested)
        {
            await _client.CloseAsync(
                WebSocketCloseStatus.NormalClosure,
                "ClosingConnection",
                stoppingToken);
        }
    }

    private async Task<IArubaConnection> ReceiveInternal(CancellationToken stoppingToken)
    {
        // OpenConnection throws when no connection can be made, so reading starts only on an open
        // socket.
        await OpenConnection(stoppingToken);
        await ReceiveMessage(stoppingToken);
        return this;
    }

    private async Task OpenConnection(CancellationToken stoppingToken)
    {
        // This list is local to each call, so attempt counting starts again whenever
        // OpenConnection is entered.
        var exceptions = new List<Exception>();

        // Only thrown attempts count toward the limit. With RetryAttempts 3, three failed
        // connects, each followed by a new client and a delay, end the loop. A missing key or
        // token only delays, so that path repeats until a token is obtained, the instance is
        // closed, or the token is cancelled.
        while (!_isClosed
            && _client.State != WebSocketState.Open
            && exceptions.Count < _settings.RetryAttempts
            && !stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Returns true without any HTTP call when the client has already left the None
                // state.
                if (await RefreshToken(stoppingToken))
                {
                    await _client.ConnectAsync(
                        new Uri($"wss://{Host}/streaming/api"),
                        stoppingToken);
                    _logger.LogInformation(
                        "Connected to {Host} ({DataProviderName})",
                        Host,
                        DataProvider.Name);
                    // Clearing the list keeps the check after the loop from throwing for failures
                    // that came before this successful connect.
                    exceptions.Clear();
                }
                else
                {
                    _telemetry.IncrementInvalidAuthorizationCounter();
                    await Task.Delay(_settings.RetryDelayMilliseconds, stoppingToken);
                }
            }
            catch (Exception e)
            {
                if (exceptions.Count == 0)
                {
                    _logger.LogInformation(
                        "Connection attempt to {Host} ({DataProviderName}) failed",
                        Host,
                        DataProvider.Name);
                }

                exceptions.Add(e);

                _logger.LogDebug(
                    e,
                    "Error while connecting to {Host} for DP {DataProviderId} ({Attempted}/{Limit})",
                    Host,
                    DataProvider.Id,
                    exceptions.Count,
                    _settings.RetryAttempts);
                // A ClientWebSocket cannot connect a second time after a failed ConnectAsync. The
                // new client also starts in the None state, so RefreshToken can set authorization
                // again.
                InitializeClient();
                // If the token is cancelled, this delay throws out of the method and skips the
                // aggregate handling below.
                await Task.Delay(_settings.RetryDelayMilliseconds, stoppingToken);
            }
        }

        _isConnected = _client.State == WebSocketState.Open;

        // Also throws, with an empty AggregateException, when the loop ended because the instance
        // was closed or the token was cancelled before any failure.
        if (_client.State != WebSocketState.Open || exceptions.Count > 0)
        {
            var finalException = new AggregateException(exceptions);
            _logger.LogError(
                finalException,
                "Can't establish Aruba streaming connection to {Host} ({DataProviderName}) "
                + "after {RetryAttempts} attempts. Position updates will not be received.",
                Host,
                DataProvider.Name,
                exceptions.Count);
            throw finalException;
        }
    }

    private async Task ReceiveMessage(CancellationToken token = default)
    {
        try
        {
            // When the item stream ends, this side closes the socket and the loop re-checks the
            // state, which normally ends the loop.
            while (_client.State == WebSocketState.Open)
            {
                _logger.LogDebug(
                    "Waiting for the next Aruba position update from {Host} for DP {DataProviderId}",
                    Host,
                    DataProvider.Id);
                await foreach (var item in _client.ReadItems(token))
                {
                    LogIncomingMessage(item.Payload);
                    await _converter.ParseAndPublish(item.Payload, DataProvider.Id, token);
                    // Resetting after each published payload means only failures without a success
                    // in between move toward the limit.
                    _receiveErrors.Clear();
                }

                await CloseInternal(token);
                _logger.LogInformation(
                    "Connection to {Host} ({DataProviderName}) closed by remote host",
                    Host,
                    DataProvider.Name);
            }
        }
        catch (Exception e)
        {
            _receiveErrors.Add(e);

            // With RetryAttempts 3, the fourth failure without a published payload in between
            // throws; earlier failures only trigger a reconnect.
            if (_receiveErrors.Count > _settings.RetryAttempts)
            {
                var finalException = new AggregateException(_receiveErrors);
                _logger.LogError(
                    finalException,
                    "Can't read data from Aruba streaming connection to {Host} ({DataProviderName}). "
                    + "{RetryAttempts} attempts performed. Position updates will not be received.",
                    Host,
                    DataProvider.Name,
                    _receiveErrors.Count);
                throw finalException;
            }

            // Reconnects and returns without reading, so the caller's next ReceiveNext starts
            // reading again.
            InitializeClient();
            await OpenConnection(token);
        }
    }

    private void LogIncomingMessage(ArraySegment<byte> buffer)
    {
        // The full payload is logged as Base64 only at Trace level; otherwise a short Debug line
        // without content is written.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace(
                "Aruba full message received from {Host} for DP {DataProviderId}: {Buffer}",
                Host,
                DataProvider.Id,
                Convert.ToBase64String(buffer));
        }
        else
        {
            _logger.LogDebug(
                "Aruba message received from {Host} for DP {DataProviderId}",
                Host,
                DataProvider.Id);
        }
    }

    [MemberNotNull(nameof(_client))]
    private void InitializeClient()
    {
        // The old socket is aborted before it is replaced, so its underlying connection is not
        // left open.
        _client?.Abort();
        _client = new ClientWebSocket();
        // Headers belong to each client's options, so the topic is set again for every new
        // instance.
        _client.Options.SetRequestHeader("Topic", LocationTopic);
    }

    private async Task<bool> RefreshToken(CancellationToken cancellationToken)
    {
        // Request headers can only be changed before connecting, so a client past None keeps
        // whatever authorization it already has.
        if (_client.State != WebSocketState.None)
        {
            _logger.LogDebug(
                "Can't set authorization for a client in {WebSocketState} state while connecting to {Host} for DP {DataProviderId} ",
                _client.State,
                Host,
                DataProvider.Id);
            return true;
        }

        // A missing key returns false, which makes OpenConnection count an invalid authorization
        // and wait before trying again.
        var key = DataProvider.GetToken();

        if (key is null)
        {
            _logger.LogWarning(
                "Could not find a key for the Aruba streaming connection to {Host} for DP {DataProviderId}",
                Host,
                DataProvider.Id);
            return false;
        }

        using var client = _httpClientFactory.CreateClient();
        // TryAddWithoutValidation sends the stored key unchanged as the Authorization header.
        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", key);
        using var response = await client.GetAsync(
            $"https://{Host}/streaming/token/validate", cancellationToken);

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        var jsonNode = await JsonNode.ParseAsync(stream, cancellationToken: cancellationToken);
        // The response status is not checked here. A body without a "token" value yields null, and
        // a body that is not JSON throws from ParseAsync, which OpenConnection counts as a failed
        // attempt.
        key = jsonNode?["token"]?.GetValue<string>();

        if (key is null)
        {
            _logger.LogWarning(
                "Could not obtain a token for the Aruba streaming connection to {Host} ({DataProviderName})",
                Host,
                DataProvider.Name);
            return false;
        }

        _logger.LogDebug(
            "Successfully obtained a token to {Host} for DP {DataProviderId}",
            Host,
            DataProvider.Id);
        // The validated token, not the stored key, is what ConnectAsync sends as the Authorization
        // header.
        _client.Options.SetRequestHeader("Authorization", key);

        return true;
    }
}
