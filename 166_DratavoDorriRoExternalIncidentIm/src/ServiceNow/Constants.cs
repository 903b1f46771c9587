namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow
{
    /// <summary>
    /// Names carrying the x_dratavo_dorriro prefix belong to the scoped application. Device, device
    /// mapping and activity each have a staging name paired with a production name.
    /// </summary>
    internal static class Constants
    {
        public const string EndpointServiceNowAppVersion = "x_dratavo_dorriro/v1/dorriro/version";

        /// <summary>
        /// Name of table used to insert new DorriRo Workbench Access Requests
        /// </summary>
        public const string ServiceNowDorriRoWorkbenchAccessRequest = "x_dratavo_dorriro_workbench_access_request";

        public const string TableDeviceMappingProduction = "x_dratavo_dorriro_device_mapping";

        public const string TableDeviceMappingStaging = "x_dratavo_dorriro_device_mapping_staging";

        public const string EndpointDeviceRetire = "x_dratavo_dorriro/dorriro_device/retire";

        public const string TableDeviceStaging = "x_dratavo_dorriro_device_staging_import_set";

        public const string TableDeviceProduction = "x_dratavo_dorriro_dorriro_devices";

        public const string TableActivityStaging = "x_dratavo_dorriro_activity_staging_import_set";

        public const string TableActivityProduction = "x_dratavo_dorriro_activities";

        public const string ViewTableActivityAttachmentProduction = "x_dratavo_dorriro_activity_attachment";

        public const string TableCiHardwareProduction = "x_dratavo_dorriro_task_ci_hardware";

        public const string TableIncidentWatermark = "x_dratavo_dorriro_watermark";

        /// <summary>
        /// This is the platform's own incident table, outside the application scope, so it has no
        /// prefix.
        /// </summary>
        public const string TableIncidentProduction = "incident";

        /// <summary>
        /// Main service-now table API
        /// </summary>
        public const string TableApiVer = "v2";

        /// <summary>
        /// Batch API version
        /// </summary>
        public const string BatchApiVer = "v1";

        /// <summary>
        /// Attachment API version.
        /// </summary>
        public const string AttachmentApiVer = "v1";
    }
}
