// Resource accessors for Properties/Resources.resx (written from the names the code uses).
using System.Globalization;
using System.Resources;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Properties
{
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("Dratavo.DorriRo.Utility.Admin.Framework.Properties.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string About_Tab_Name => ResourceManager.GetString("About_Tab_Name", Culture);

        public static string AddApiClient_ClientType_ApiClient => ResourceManager.GetString("AddApiClient_ClientType_ApiClient", Culture);

        public static string AddApiClient_ClientType_BrowserClient => ResourceManager.GetString("AddApiClient_ClientType_BrowserClient", Culture);

        public static string AddApiClient_ClientType_CrossSystemClient => ResourceManager.GetString("AddApiClient_ClientType_CrossSystemClient", Culture);

        public static string AddApiClient_Error => ResourceManager.GetString("AddApiClient_Error", Culture);

        public static string Agent_Service_Display_Name => ResourceManager.GetString("Agent_Service_Display_Name", Culture);

        public static string Agent_Service_Tab_Name => ResourceManager.GetString("Agent_Service_Tab_Name", Culture);

        public static string CertificatePasswordWindowTitle => ResourceManager.GetString("CertificatePasswordWindowTitle", Culture);

        public static string Certificate_Agent_Certificate_Label => ResourceManager.GetString("Certificate_Agent_Certificate_Label", Culture);

        public static string Certificate_Agent_Server_Generate_Success => ResourceManager.GetString("Certificate_Agent_Server_Generate_Success", Culture);

        public static string Certificate_Conflict_Warning => ResourceManager.GetString("Certificate_Conflict_Warning", Culture);

        public static string Certificate_Location_Client_Certificate_Label => ResourceManager.GetString("Certificate_Location_Client_Certificate_Label", Culture);

        public static string Certificate_Location_Client_Generate_Success => ResourceManager.GetString("Certificate_Location_Client_Generate_Success", Culture);

        public static string Certificate_Location_Server_Certificate_Label => ResourceManager.GetString("Certificate_Location_Server_Certificate_Label", Culture);

        public static string Certificate_Name_Empty => ResourceManager.GetString("Certificate_Name_Empty", Culture);

        public static string Certificate_Not_Found => ResourceManager.GetString("Certificate_Not_Found", Culture);

        public static string ChatAdminDisabledWarningCaption => ResourceManager.GetString("ChatAdminDisabledWarningCaption", Culture);

        public static string ChatAdminDisabledwarningDescriptionDisable => ResourceManager.GetString("ChatAdminDisabledwarningDescriptionDisable", Culture);

        public static string ChatAdminDisabledwarningDescriptionEnable => ResourceManager.GetString("ChatAdminDisabledwarningDescriptionEnable", Culture);

        public static string DatabaseApplySettingsConfirmation => ResourceManager.GetString("DatabaseApplySettingsConfirmation", Culture);

        public static string DatabaseApplySettingsConfirmationTitle => ResourceManager.GetString("DatabaseApplySettingsConfirmationTitle", Culture);

        public static string DatabaseApplySettingsConfirmationWithWarnings => ResourceManager.GetString("DatabaseApplySettingsConfirmationWithWarnings", Culture);

        public static string DatabaseApplySettingsUserCancelled => ResourceManager.GetString("DatabaseApplySettingsUserCancelled", Culture);

        public static string DatabaseFailedToCheckActiveHosts => ResourceManager.GetString("DatabaseFailedToCheckActiveHosts", Culture);

        public static string DatabaseHealthCheckFailed => ResourceManager.GetString("DatabaseHealthCheckFailed", Culture);

        public static string DatabaseRegistryAndConfigArentEquivalent => ResourceManager.GetString("DatabaseRegistryAndConfigArentEquivalent", Culture);

        public static string DatabaseRequiredFieldError => ResourceManager.GetString("DatabaseRequiredFieldError", Culture);

        public static string DatabaseServiceIsNotStarted => ResourceManager.GetString("DatabaseServiceIsNotStarted", Culture);

        public static string DatabaseSettingsInvalid => ResourceManager.GetString("DatabaseSettingsInvalid", Culture);

        public static string DatabaseSettingsValidationFailed => ResourceManager.GetString("DatabaseSettingsValidationFailed", Culture);

        public static string DatabaseThereAreActiveHosts => ResourceManager.GetString("DatabaseThereAreActiveHosts", Culture);

        public static string DatabaseUnableToApplySettings => ResourceManager.GetString("DatabaseUnableToApplySettings", Culture);

        public static string DatabaseUnableToApplySettingsTitle => ResourceManager.GetString("DatabaseUnableToApplySettingsTitle", Culture);

        public static string DatabaseVerificationResultUnavailable => ResourceManager.GetString("DatabaseVerificationResultUnavailable", Culture);

        public static string DsCertificate_Expired => ResourceManager.GetString("DsCertificate_Expired", Culture);

        public static string DsCertificate_Expires => ResourceManager.GetString("DsCertificate_Expires", Culture);

        public static string DsCertificate_GenerateError_FailedToGetCertificate => ResourceManager.GetString("DsCertificate_GenerateError_FailedToGetCertificate", Culture);

        public static string Error => ResourceManager.GetString("Error", Culture);

        public static string Error_Agent_Certificate => ResourceManager.GetString("Error_Agent_Certificate", Culture);

        public static string Error_Agent_Certificate_Missing => ResourceManager.GetString("Error_Agent_Certificate_Missing", Culture);

        public static string Error_Agent_Service_Not_Installed => ResourceManager.GetString("Error_Agent_Service_Not_Installed", Culture);

        public static string Error_Agent_Service_Not_Running => ResourceManager.GetString("Error_Agent_Service_Not_Running", Culture);

        public static string Error_Agent_Service_Port_Missing => ResourceManager.GetString("Error_Agent_Service_Port_Missing", Culture);

        public static string Error_Bound_Certifcate_Issues => ResourceManager.GetString("Error_Bound_Certifcate_Issues", Culture);

        public static string Error_Certificate => ResourceManager.GetString("Error_Certificate", Culture);

        public static string Error_Certificate_Missing => ResourceManager.GetString("Error_Certificate_Missing", Culture);

        public static string Error_Certificate_Not_Valid => ResourceManager.GetString("Error_Certificate_Not_Valid", Culture);

        public static string Error_DsCertificate_Expired => ResourceManager.GetString("Error_DsCertificate_Expired", Culture);

        public static string Error_DsCertificate_Invalid => ResourceManager.GetString("Error_DsCertificate_Invalid", Culture);

        public static string Error_DsCertificate_Missing => ResourceManager.GetString("Error_DsCertificate_Missing", Culture);

        public static string Error_Failed_Check_Ds_Connection => ResourceManager.GetString("Error_Failed_Check_Ds_Connection", Culture);

        public static string Error_Failed_GetMcConnectionData => ResourceManager.GetString("Error_Failed_GetMcConnectionData", Culture);

        public static string Error_Failed_Get_Ds_Servers => ResourceManager.GetString("Error_Failed_Get_Ds_Servers", Culture);

        public static string Error_Failed_UpdateStorageFolderInMc => ResourceManager.GetString("Error_Failed_UpdateStorageFolderInMc", Culture);

        public static string Error_HealthCheck_Failed_Rest_Service => ResourceManager.GetString("Error_HealthCheck_Failed_Rest_Service", Culture);

        public static string Error_HealthCheck_Keys_Failed => ResourceManager.GetString("Error_HealthCheck_Keys_Failed", Culture);

        public static string Error_HealthCheck_Keys_Failed_For_Key => ResourceManager.GetString("Error_HealthCheck_Keys_Failed_For_Key", Culture);

        public static string Error_HealthCheck_RestApi_Not_Found => ResourceManager.GetString("Error_HealthCheck_RestApi_Not_Found", Culture);

        public static string Error_HealthCheck_Timeout => ResourceManager.GetString("Error_HealthCheck_Timeout", Culture);

        public static string Error_HelpDesk_Service_Not_Installed => ResourceManager.GetString("Error_HelpDesk_Service_Not_Installed", Culture);

        public static string Error_HelpDesk_Service_Not_Running => ResourceManager.GetString("Error_HelpDesk_Service_Not_Running", Culture);

        public static string Error_Invalid_Workflow_Configuration => ResourceManager.GetString("Error_Invalid_Workflow_Configuration", Culture);

        public static string Error_Invalid_Workflows => ResourceManager.GetString("Error_Invalid_Workflows", Culture);

        public static string Error_LocationServiceApi => ResourceManager.GetString("Error_LocationServiceApi", Culture);

        public static string Error_Location_Certificate_Missing => ResourceManager.GetString("Error_Location_Certificate_Missing", Culture);

        public static string Error_Location_Service_Certificate => ResourceManager.GetString("Error_Location_Service_Certificate", Culture);

        public static string Error_Location_Service_Not_Installed => ResourceManager.GetString("Error_Location_Service_Not_Installed", Culture);

        public static string Error_Location_Service_Not_Running => ResourceManager.GetString("Error_Location_Service_Not_Running", Culture);

        public static string Error_Location_Service_Port_Missing => ResourceManager.GetString("Error_Location_Service_Port_Missing", Culture);

        public static string Error_LowMobiControlVersion => ResourceManager.GetString("Error_LowMobiControlVersion", Culture);

        public static string Error_MobiControl_Integration => ResourceManager.GetString("Error_MobiControl_Integration", Culture);

        public static string Error_MobiControl_NotConfigured => ResourceManager.GetString("Error_MobiControl_NotConfigured", Culture);

        public static string Error_Multiple_Instances_Running => ResourceManager.GetString("Error_Multiple_Instances_Running", Culture);

        public static string Error_PasswordEmpty => ResourceManager.GetString("Error_PasswordEmpty", Culture);

        public static string Error_RestApi => ResourceManager.GetString("Error_RestApi", Culture);

        public static string Error_Save_Config_Failed => ResourceManager.GetString("Error_Save_Config_Failed", Culture);

        public static string Error_Service_Invalid_State => ResourceManager.GetString("Error_Service_Invalid_State", Culture);

        public static string Error_Service_Timeout => ResourceManager.GetString("Error_Service_Timeout", Culture);

        public static string Error_Start_Service_Failed => ResourceManager.GetString("Error_Start_Service_Failed", Culture);

        public static string Error_Tunnel_Service_Not_Installed => ResourceManager.GetString("Error_Tunnel_Service_Not_Installed", Culture);

        public static string Error_Tunnel_Service_Not_Running => ResourceManager.GetString("Error_Tunnel_Service_Not_Running", Culture);

        public static string Error_UserNameEmpty => ResourceManager.GetString("Error_UserNameEmpty", Culture);

        public static string GenerateRdpCredentials_Failed_ToGenerate => ResourceManager.GetString("GenerateRdpCredentials_Failed_ToGenerate", Culture);

        public static string GenerateRdpCredentials_Failed_ToSaveToDb => ResourceManager.GetString("GenerateRdpCredentials_Failed_ToSaveToDb", Culture);

        public static string GenerateRdpCredentials_Success => ResourceManager.GetString("GenerateRdpCredentials_Success", Culture);

        public static string GlobalProxy_Tab_Name => ResourceManager.GetString("GlobalProxy_Tab_Name", Culture);

        public static string HealthCheck_RestApi_Format_Error => ResourceManager.GetString("HealthCheck_RestApi_Format_Error", Culture);

        public static string HealthCheck_Warning_StatusForRemoteService => ResourceManager.GetString("HealthCheck_Warning_StatusForRemoteService", Culture);

        public static string HelpDesk_Help_Url => ResourceManager.GetString("HelpDesk_Help_Url", Culture);

        public static string HelpDesk_Service_Display_Name => ResourceManager.GetString("HelpDesk_Service_Display_Name", Culture);

        public static string HelpDesk_Service_Tab_Name => ResourceManager.GetString("HelpDesk_Service_Tab_Name", Culture);

        public static string Info => ResourceManager.GetString("Info", Culture);

        public static string Info_Port_Changed => ResourceManager.GetString("Info_Port_Changed", Culture);

        public static string Invalid_Fqdn_Message => ResourceManager.GetString("Invalid_Fqdn_Message", Culture);

        public static string Invalid_Location_Server_Id => ResourceManager.GetString("Invalid_Location_Server_Id", Culture);

        public static string Invalid_Location_Server_Port_Changes => ResourceManager.GetString("Invalid_Location_Server_Port_Changes", Culture);

        public static string Invalid_Location_Service_Fqdn_Changes => ResourceManager.GetString("Invalid_Location_Service_Fqdn_Changes", Culture);

        public static string Invalid_Port_Message => ResourceManager.GetString("Invalid_Port_Message", Culture);

        public static string Keys_DevEnv_ServiceRestart => ResourceManager.GetString("Keys_DevEnv_ServiceRestart", Culture);

        public static string Keys_Regenerate_Button => ResourceManager.GetString("Keys_Regenerate_Button", Culture);

        public static string Keys_Regenerate_Force_Warning => ResourceManager.GetString("Keys_Regenerate_Force_Warning", Culture);

        public static string Keys_Regenerate_Multihost_Warning => ResourceManager.GetString("Keys_Regenerate_Multihost_Warning", Culture);

        public static string Keys_Regenerate_ServiceWillBeRestarted => ResourceManager.GetString("Keys_Regenerate_ServiceWillBeRestarted", Culture);

        public static string Keys_Regenerate_Warning => ResourceManager.GetString("Keys_Regenerate_Warning", Culture);

        public static string Keys_Regeneration_FailedToUpdateKeys => ResourceManager.GetString("Keys_Regeneration_FailedToUpdateKeys", Culture);

        public static string Keys_Regeneration_Success => ResourceManager.GetString("Keys_Regeneration_Success", Culture);

        public static string Location_Service_Tab_Name => ResourceManager.GetString("Location_Service_Tab_Name", Culture);

        public static string LogLevel_ALL => ResourceManager.GetString("LogLevel_ALL", Culture);

        public static string LogLevel_DEBUG => ResourceManager.GetString("LogLevel_DEBUG", Culture);

        public static string LogLevel_ERROR => ResourceManager.GetString("LogLevel_ERROR", Culture);

        public static string LogLevel_FATAL => ResourceManager.GetString("LogLevel_FATAL", Culture);

        public static string LogLevel_INFO => ResourceManager.GetString("LogLevel_INFO", Culture);

        public static string LogLevel_OFF => ResourceManager.GetString("LogLevel_OFF", Culture);

        public static string LogLevel_WARNING => ResourceManager.GetString("LogLevel_WARNING", Culture);

        public static string LogSettings => ResourceManager.GetString("LogSettings", Culture);

        public static string Progress_Status_Restarting_Service => ResourceManager.GetString("Progress_Status_Restarting_Service", Culture);

        public static string Progress_Status_Saving_Config => ResourceManager.GetString("Progress_Status_Saving_Config", Culture);

        public static string Prompt_Ports_No_Certificate_Bound => ResourceManager.GetString("Prompt_Ports_No_Certificate_Bound", Culture);

        public static string RefreshRcCertificate_Error_FailedToReadConnString => ResourceManager.GetString("RefreshRcCertificate_Error_FailedToReadConnString", Culture);

        public static string RefreshRcCertificate_Error_FailedToReadRcCertificateFromMcDb => ResourceManager.GetString("RefreshRcCertificate_Error_FailedToReadRcCertificateFromMcDb", Culture);

        public static string RefreshRcCertificate_Error_FailedToWriteRcCertificateToRcDb => ResourceManager.GetString("RefreshRcCertificate_Error_FailedToWriteRcCertificateToRcDb", Culture);

        public static string RefreshRcCertificate_Error_McConnectionsNotFound => ResourceManager.GetString("RefreshRcCertificate_Error_McConnectionsNotFound", Culture);

        public static string RefreshRcCertificate_Error_RcCertNotFound => ResourceManager.GetString("RefreshRcCertificate_Error_RcCertNotFound", Culture);

        public static string RefreshRcCertificate_Failed => ResourceManager.GetString("RefreshRcCertificate_Failed", Culture);

        public static string RefreshRcCertificate_Success => ResourceManager.GetString("RefreshRcCertificate_Success", Culture);

        public static string RequiredFieldError => ResourceManager.GetString("RequiredFieldError", Culture);

        public static string Save_Progress_Title => ResourceManager.GetString("Save_Progress_Title", Culture);

        public static string ServiceNotInstalled => ResourceManager.GetString("ServiceNotInstalled", Culture);

        public static string Service_Management => ResourceManager.GetString("Service_Management", Culture);

        public static string Success => ResourceManager.GetString("Success", Culture);

        public static string Success_UpdateStorageFolderInMc => ResourceManager.GetString("Success_UpdateStorageFolderInMc", Culture);

        public static string System_Health => ResourceManager.GetString("System_Health", Culture);

        public static string Warning => ResourceManager.GetString("Warning", Culture);

        public static string Warning_DsCertificate_Expiring => ResourceManager.GetString("Warning_DsCertificate_Expiring", Culture);

        public static string Warning_InvalidServerCertificate => ResourceManager.GetString("Warning_InvalidServerCertificate", Culture);

        public static string Warning_StorageFolderChange => ResourceManager.GetString("Warning_StorageFolderChange", Culture);

        public static string WebConsole_Not_Configured => ResourceManager.GetString("WebConsole_Not_Configured", Culture);

        public static string Workflows_Caption => ResourceManager.GetString("Workflows_Caption", Culture);

    }
}
