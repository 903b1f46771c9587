namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;

using System.Runtime.Serialization;

[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
public enum AddressType 
{
    [EnumMember(Value = "L3_ADDRESS_TYPE_UNSPECIFIED")]
    L3_ADDRESS_TYPE_UNSPECIFIED = 0,
    [EnumMember(Value = "L3_ADDRESS_TYPE_IP_ADDRESS")]
    L3_ADDRESS_TYPE_IP_ADDRESS = 1,
    [EnumMember(Value = "L3_ADDRESS_TYPE_IP_SUBNET")]
    L3_ADDRESS_TYPE_IP_SUBNET = 2,
    [EnumMember(Value = "L3_ADDRESS_TYPE_IP_RANGE")]
    L3_ADDRESS_TYPE_IP_RANGE = 3,
    [EnumMember(Value = "UNRECOGNIZED")]
    UNRECOGNIZED = 4,
}
