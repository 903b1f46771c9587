namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqRadioMode
    {
        
        [EnumMember(Value = @"B_G")]
        B_G = 0,
        
        [EnumMember(Value = @"G_N")]
        G_N = 1,
        
        [EnumMember(Value = @"A")]
        A = 2,
        
        [EnumMember(Value = @"A_N")]
        A_N = 3,
        
        [EnumMember(Value = @"AC")]
        AC = 4,
        
        [EnumMember(Value = @"AX_2_4_GHZ")]
        AX_2_4_GHZ = 5,
        
        [EnumMember(Value = @"AX_5_GHZ")]
        AX_5_GHZ = 6,
        
        [EnumMember(Value = @"AX_6_GHZ")]
        AX_6_GHZ = 7,
    }
}
