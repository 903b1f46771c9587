namespace Application.Features.LiveView.Contracts.Incoming;

/// <summary>
/// Payload-free incoming message; its type alone carries the pause signal.
/// </summary>
public record LvPause : LvMessage;
