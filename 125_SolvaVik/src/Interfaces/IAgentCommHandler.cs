using System;
using SolvaVik.Models;

namespace SolvaVik.Interfaces;

/// <summary>
/// Implementations must have ExecuteRequest set before messages arrive.
/// </summary>
public interface IAgentCommHandler
{
    public Action<WebMessage> ExecuteRequest { get; set; }
    public bool IsConnected { get; }
    /// <summary>
    /// Event to notify when the connection status changes.
    /// </summary>
    event EventHandler? AgentConnectionStatusChangedEvent;
    /// <summary>
    /// Sends a request to the agent.
    /// </summary>
    /// <param name="message">The request to be sent.</param>
    void Send(WebMessage message);
}
