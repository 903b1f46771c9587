namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqSubscriptionMessageType
    {
        
        [EnumMember(Value = @"LOCATION_AP_CENTRIC")]
        LOCATION_AP_CENTRIC = 0,
        
        [EnumMember(Value = @"LOCATION_CLIENT_CENTRIC")]
        LOCATION_CLIENT_CENTRIC = 1,
        
        [EnumMember(Value = @"AUDIT_LOG_ALL")]
        AUDIT_LOG_ALL = 2,
        
        [EnumMember(Value = @"GDPR_LOG_ALL")]
        GDPR_LOG_ALL = 3,
        
        [EnumMember(Value = @"CREDENTIAL_LOG_ALL")]
        CREDENTIAL_LOG_ALL = 4,
        
        [EnumMember(Value = @"ACCOUNTING_LOG_ALL")]
        ACCOUNTING_LOG_ALL = 5,
        
        [EnumMember(Value = @"AUTHENTICATION_LOG_ALL")]
        AUTHENTICATION_LOG_ALL = 6,
        
        [EnumMember(Value = @"EMAIL_LOG_ALL")]
        EMAIL_LOG_ALL = 7,
        
        [EnumMember(Value = @"SMS_LOG_ALL")]
        SMS_LOG_ALL = 8,
    }
}
