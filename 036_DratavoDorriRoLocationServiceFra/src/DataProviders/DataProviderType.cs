namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Supported types of the data providers.
/// </summary>
public enum DataProviderType : short
{
    /// <summary>
    /// NOT an actual data provider.
    /// </summary>
    None = -1,

    /// <summary>
    /// MobiControl's own data provider.
    /// </summary>
    MobiControl,

    /// <summary>
    /// Cisco Spaces data provider.
    /// </summary>
    Cisco,

    /// <summary>
    /// Extreme Platform ONE data provider.
    /// </summary>
    Extreme,

    /// <summary>
    /// Juniper Location Engine. 
    /// </summary>
    Juniper,

    /// <summary>
    /// HPE Aruba Central 
    /// </summary>
    ArubaCentral,

    /// <summary>
    /// Skyhook data provider.
    /// </summary>
    Skyhook,

    /// <summary>
    /// Exit events raised from the device position cache, not by a vendor.
    /// </summary>
    Cache,

    // Names the adapters use for the members above.
    Dratavo = MobiControl,
    CiscoSpaces = Cisco,
    ExtremeLoc = Extreme,
    ExtremeXiq = Extreme,
    Mist = Juniper,
    Aruba = ArubaCentral
}
