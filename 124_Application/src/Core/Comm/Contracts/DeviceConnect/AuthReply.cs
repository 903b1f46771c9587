/*
 * Holds the server's reply to a device connect, read from JSON by the connect handler. A reply
 * missing status or error defaults to incompatible and unauthorized.
 */
using System.Text.Json.Serialization;

namespace Application.Core.Comm.Contracts.DeviceConnect;

public record AuthReply
{
    [JsonPropertyName("status")] public AgentStatusKind Status { get; init; } = AgentStatusKind.INCOMPATIBLE;
    [JsonPropertyName("error")] public ErrorKind Error { get; init; } = ErrorKind.UNAUTHORIZED;
    [JsonPropertyName("pulseInterval")] public int PulseInterval { get; init; }
    [JsonPropertyName("retryInterval")] public int RetryInterval { get; init; }
    [JsonPropertyName("devInfoInserted")] public bool DevInfoInserted { get; init; }
}
