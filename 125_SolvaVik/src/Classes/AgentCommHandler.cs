using Microsoft.Extensions.Logging;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using SolvaVik.Models;
using System;
using System.Text.Json;

namespace SolvaVik.Classes;

/// <summary>
/// Bridges the chat pipe and the app: parses agent JSON, tracks the communicator link and forwards
/// all other requests to ExecuteRequest.
/// </summary>
public class AgentCommHandler : IAgentCommHandler
{
    private readonly ILogger<AgentCommHandler> _logger;
    private readonly IChatPipeServer _chatPipeServer;
    private readonly INetworkStatusService _networkStatusService;
    private bool _isCommConnected = false;
    public bool IsConnected
    {
        get
        {
            // Connected only when all three hold: pipe up, communicator reported connected, and
            // network status connected.
            bool isConnected = _chatPipeServer.IsConnected && _isCommConnected && _networkStatusService.CurrentStatus.IsConnected;
            if (!isConnected)
            {
                _logger.LogDebug("Client disconnected; Pipe Connected: {PipeConnected}, Comm Connected: {CommConnected}, Network Connected: {NetworkConnected}", _chatPipeServer.IsConnected, _isCommConnected, _networkStatusService.CurrentStatus.IsConnected);
            }
            return isConnected;
        }
    }
    public required Action<WebMessage> ExecuteRequest { get; set; }
    public event EventHandler? AgentConnectionStatusChangedEvent;

    public AgentCommHandler(
        IChatPipeServer chatPipeServer,
        ILogger<AgentCommHandler> logger,
        INetworkStatusService networkStatusService
    ) {
        _logger = logger;
        _chatPipeServer = chatPipeServer;
        _networkStatusService = networkStatusService;

        // Subscribed in the constructor and never removed, so the handler lives as long as the
        // pipe server holds it.
        _chatPipeServer.AgentMessageRecievedEvent += OnAgentMessageReceived;
        _chatPipeServer.AgentConnectionStatusChangedEvent += OnAgentConnectionStatusChanged;
    }

    /// <summary>
    /// Sends a request to the agent.
    /// Requests can include messages, notifications, and new conversions.
    /// </summary>
    /// <param name="message">The request to be sent.</param>
    public void Send(WebMessage message)
    {
        _logger.LogInformation("Sending message: {Message}", message);
        _chatPipeServer.Send(message);
    }

    /// <summary>
    /// Handles messages received from the Communicator.
    /// Processes and updates the application state based on the message content.
    /// </summary>
    /// <param name="message">The received message content as a string.</param>
    private void OnAgentMessageReceived(object? sender, string message)
    {
        // A malformed string makes Deserialize throw rather than return null; only a JSON null
        // literal reaches the null check.
        WebMessage? webMessage = JsonSerializer.Deserialize<WebMessage>(message);
        _logger.LogInformation("Received message: {Message}", webMessage);
        if (webMessage == null)
        {
            return;
        }
        // Comm status messages are consumed here and never reach ExecuteRequest.
        switch (webMessage.Type)
        {
            case WebMessageType.CommConnected:
                OnCommConnectionStatusChanged(true);
                break;
            case WebMessageType.CommDisconnected:
                OnCommConnectionStatusChanged(false);
                break;
            default:
                // ExecuteRequest is required, so it is set at construction and is not
                // null-checked.
                ExecuteRequest(webMessage);
                break;
        }
    }

    /// <summary>
    /// Handles connection status changes for the agent.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnAgentConnectionStatusChanged(object? sender, EventArgs e)
    {
        // A dropped pipe implies the communicator is unreachable too, so its flag is cleared; a
        // reconnect waits for a CommConnected message.
        if (!_chatPipeServer.IsConnected)
        {
            OnCommConnectionStatusChanged(false);
        }
        _logger.LogDebug("Agent connection status changed: {Status}", _chatPipeServer.IsConnected);
    }

    /// <summary>
    /// Handles connection status changes for the communicator.
    /// </summary>
    /// <param name="isConnected">The new connection status.</param>
    private void OnCommConnectionStatusChanged(bool isConnected)
    {
        // Repeated messages with the same state raise no event, so subscribers see only real
        // transitions.
        if (_isCommConnected != isConnected)
        {
            _isCommConnected = isConnected;
            PublishConnectionStatus();
            _logger.LogDebug("COMM connection status changed: {Status}", isConnected ? "Connected" : "Disconnected");
        }

    }

    private void PublishConnectionStatus()
    {
        // Carries no state; subscribers re-read IsConnected, which also folds in pipe and network
        // status.
        AgentConnectionStatusChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
