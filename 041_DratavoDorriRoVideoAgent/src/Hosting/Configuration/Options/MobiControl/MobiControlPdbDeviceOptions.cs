namespace Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options.MobiControl;

/// <summary>
///     Connection options to communicate with the MobiControl APIs
/// </summary>
public sealed class MobiControlPdbDeviceOptions
{
    public const string SectionKey = "Device";

    /// <summary>
    ///     The device name
    /// </summary>
    public string? DeviceName { get; set; }

    /// <summary>
    ///     The device ID
    /// </summary>
    public string? DeviceId { get; set; }
}
