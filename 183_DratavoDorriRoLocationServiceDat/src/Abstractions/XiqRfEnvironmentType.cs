namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqRfEnvironmentType
    {
        
        [EnumMember(Value = @"AUTO_ESTIMATE")]
        AUTO_ESTIMATE = 0,
        
        [EnumMember(Value = @"OFFICE")]
        OFFICE = 1,
        
        [EnumMember(Value = @"OUTDOOR_FREE_SPACE")]
        OUTDOOR_FREE_SPACE = 2,
        
        [EnumMember(Value = @"OBSTRUCTED_IN_BUILDING")]
        OBSTRUCTED_IN_BUILDING = 3,
        
        [EnumMember(Value = @"OUTDOOR_SUBURBAN")]
        OUTDOOR_SUBURBAN = 4,
        
        [EnumMember(Value = @"WAREHOUSE")]
        WAREHOUSE = 5,
        
        [EnumMember(Value = @"OUTDOOR_DENSE_URBAN")]
        OUTDOOR_DENSE_URBAN = 6,
    }
}
