namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqWiredFilterType
    {
        
        [EnumMember(Value = @"DHCP")]
        DHCP = 0,
        
        [EnumMember(Value = @"RADIUS")]
        RADIUS = 1,
        
        [EnumMember(Value = @"LLDP")]
        LLDP = 2,
        
        [EnumMember(Value = @"ARP")]
        ARP = 3,
        
        [EnumMember(Value = @"MDNS")]
        MDNS = 4,
    }
}
