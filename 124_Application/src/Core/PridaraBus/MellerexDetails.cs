/*
 * Groups four required state strings for install, WebSocket, authentication and service binding,
 * and each must be set at creation.
 */
using System.Diagnostics.CodeAnalysis;

namespace Application.Core.PridaraBus;

internal record MellerexDetails
{
    public required string InstallState { get; set; }
    public required string WebSocketState { get; set; }
    public required string AuthState { get; set; }
    public required string ServiceBoundState { get; set; }
}
