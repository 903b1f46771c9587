namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;

/// <summary>
/// L3 address type.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum AddressType
{
    /// <summary>
    /// Undefined address type.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = @"L3_ADDRESS_TYPE_UNSPECIFIED")]
    L3_ADDRESS_TYPE_UNSPECIFIED = 0,

    /// <summary>
    /// Single IP address (IPv4/IPv6).
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = @"L3_ADDRESS_TYPE_IP_ADDRESS")]
    L3_ADDRESS_TYPE_IP_ADDRESS = 1,

    /// <summary>
    /// IP subnet.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = @"L3_ADDRESS_TYPE_IP_SUBNET")]
    L3_ADDRESS_TYPE_IP_SUBNET = 2,

    /// <summary>
    /// IP range.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = @"L3_ADDRESS_TYPE_IP_RANGE")]
    L3_ADDRESS_TYPE_IP_RANGE = 3,

    /// <summary>
    /// Unknown address type.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = @"UNRECOGNIZED")]
    // ReSharper disable once InconsistentNaming
    UNRECOGNIZED = 4,
}
