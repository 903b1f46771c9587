namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqSsidAccessSecurityType
    {
        
        [EnumMember(Value = @"OPEN")]
        OPEN = 0,
        
        [EnumMember(Value = @"ENHANCED_OPEN")]
        ENHANCED_OPEN = 1,
        
        [EnumMember(Value = @"PPSK")]
        PPSK = 2,
        
        [EnumMember(Value = @"PSK")]
        PSK = 3,
        
        [EnumMember(Value = @"WEP")]
        WEP = 4,
        
        [EnumMember(Value = @"TYPE_802DOT1X")]
        TYPE_802DOT1X = 5,
    }
}
