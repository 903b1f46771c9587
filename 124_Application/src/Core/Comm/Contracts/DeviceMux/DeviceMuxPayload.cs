namespace Application.Core.Comm.Contracts.DeviceMux;

/// <summary>
/// Raw text that each handler reads in its own way.
/// </summary>
public record DeviceMuxPayload(string Value);
