namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// The requested MobiControl device ids split into those the caller can see and those it cannot.
/// </summary>
internal sealed record DeviceAccessibilities
{
    public required string[] AccessibleMcDeviceIds { get; init; }

    public required string[] InaccessibleMcDeviceIds { get; init; }
}
