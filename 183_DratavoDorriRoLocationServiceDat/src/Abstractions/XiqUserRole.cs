namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqUserRole
    {
        
        [EnumMember(Value = @"ADMINISTRATOR")]
        ADMINISTRATOR = 0,
        
        [EnumMember(Value = @"OPERATOR")]
        OPERATOR = 1,
        
        [EnumMember(Value = @"MONITOR")]
        MONITOR = 2,
        
        [EnumMember(Value = @"HELP_DESK")]
        HELP_DESK = 3,
        
        [EnumMember(Value = @"GUEST_MANAGEMENT")]
        GUEST_MANAGEMENT = 4,
        
        [EnumMember(Value = @"OBSERVER")]
        OBSERVER = 5,
        
        [EnumMember(Value = @"INSTALLER")]
        INSTALLER = 6,
        
        [EnumMember(Value = @"APPLICATION_OPERATOR")]
        APPLICATION_OPERATOR = 7,
    }
}
