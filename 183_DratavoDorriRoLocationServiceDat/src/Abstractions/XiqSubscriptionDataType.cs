namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqSubscriptionDataType
    {
        
        [EnumMember(Value = @"LOCATION")]
        LOCATION = 0,
        
        [EnumMember(Value = @"AUDIT_LOG")]
        AUDIT_LOG = 1,
        
        [EnumMember(Value = @"GDPR_LOG")]
        GDPR_LOG = 2,
        
        [EnumMember(Value = @"CREDENTIAL_LOG")]
        CREDENTIAL_LOG = 3,
        
        [EnumMember(Value = @"ACCOUNTING_LOG")]
        ACCOUNTING_LOG = 4,
        
        [EnumMember(Value = @"AUTHENTICATION_LOG")]
        AUTHENTICATION_LOG = 5,
        
        [EnumMember(Value = @"EMAIL_LOG")]
        EMAIL_LOG = 6,
        
        [EnumMember(Value = @"SMS_LOG")]
        SMS_LOG = 7,
    }
}
