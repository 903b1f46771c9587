namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqUpdateClassificationRequestClassification_type
    {
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_UNSPECIFIED")]
        CLASSIFICATION_TYPE_UNSPECIFIED = 0,
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_LOCATION")]
        CLASSIFICATION_TYPE_LOCATION = 1,
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_CLOUD_CONFIG_GROUP")]
        CLASSIFICATION_TYPE_CLOUD_CONFIG_GROUP = 2,
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_IP_ADDRESS")]
        CLASSIFICATION_TYPE_IP_ADDRESS = 3,
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_IP_SUBNET")]
        CLASSIFICATION_TYPE_IP_SUBNET = 4,
        
        [EnumMember(Value = @"CLASSIFICATION_TYPE_IP_RANGE")]
        CLASSIFICATION_TYPE_IP_RANGE = 5,
        
        [EnumMember(Value = @"UNRECOGNIZED")]
        UNRECOGNIZED = 6,
    }
}
