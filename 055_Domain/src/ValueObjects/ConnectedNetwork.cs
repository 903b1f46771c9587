namespace Domain.ValueObjects;

/// <summary>
/// Holds the connected network as a single string; records compare by this value.
/// </summary>
public record ConnectedNetwork(string Value);
