namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Available status values.
/// </summary>
public enum Status : short
{
    /// <summary>
    /// Unknown.
    /// </summary>
    Unknown,

    /// <summary>
    /// The Status of the Link wrt Db is OK.
    /// </summary>
    Connected,

    /// <summary>
    /// The Status of the Link wrt Db could not be determined.
    /// </summary>
    Disconnected,

    /// <summary>
    /// Similar to "Disabled".
    /// </summary>
    Disabled = 4,

    /// <summary>
    /// Could be due to decryption error...
    /// </summary>
    AttentionRequired = 5,

    /// <summary>
    /// Data provider type without a public URL.
    /// </summary>
    Preview = 6,

    /// <summary>
    /// Data provider type with a public URL.
    /// </summary>
    Development = 7,
}
