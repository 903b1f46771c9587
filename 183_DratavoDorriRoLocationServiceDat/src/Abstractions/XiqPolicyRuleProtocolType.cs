namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqPolicyRuleProtocolType
    {
        
        [EnumMember(Value = @"ANY")]
        ANY = 0,
        
        [EnumMember(Value = @"USER_DEFINED")]
        USER_DEFINED = 1,
        
        [EnumMember(Value = @"ICMP")]
        ICMP = 2,
        
        [EnumMember(Value = @"ICMPV6")]
        ICMPV6 = 3,
        
        [EnumMember(Value = @"TCP")]
        TCP = 4,
        
        [EnumMember(Value = @"UDP")]
        UDP = 5,
        
        [EnumMember(Value = @"GRE")]
        GRE = 6,
        
        [EnumMember(Value = @"IPSEC_ESP")]
        IPSEC_ESP = 7,
        
        [EnumMember(Value = @"IPSEC_AH")]
        IPSEC_AH = 8,
    }
}
