namespace Domain.ValueObjects;

/// <summary>
/// CPU load snapshot; Used is stored as given with no range check.
/// </summary>
public record CpuInfo(int Used);
