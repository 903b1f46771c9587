namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqWirelessFilterType
    {
        
        [EnumMember(Value = @"MANAGEMENT")]
        MANAGEMENT = 0,
        
        [EnumMember(Value = @"CONTROL")]
        CONTROL = 1,
        
        [EnumMember(Value = @"DATA")]
        DATA = 2,
        
        [EnumMember(Value = @"EAPOL")]
        EAPOL = 3,
        
        [EnumMember(Value = @"BEACONS")]
        BEACONS = 4,
        
        [EnumMember(Value = @"PROBES")]
        PROBES = 5,
    }
}
