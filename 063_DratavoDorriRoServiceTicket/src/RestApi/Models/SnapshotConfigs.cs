/*
 * Holds string constants used as names of device snapshot sections and as keys for fields read
 * from profile, package and configuration rows in a snapshot. Everything is const, so the values
 * are compiled into callers and involve no state or call order.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Models
{
    /// <summary>
    /// Section names. Each constant's value is the same as its own name.
    /// </summary>
    public static class SnapshotSections
    {
        public const string DeviceDetails = "DeviceDetails";
        public const string Details = "Details";
        public const string Profiles = "Profiles";
        public const string Rules = "Rules";
        public const string ContentFiles = "ContentFiles";
        public const string Applications = "Applications";
        public const string Configuration = "Configuration";
        public const string Certificates = "Certificates";
        public const string Notes = "Notes";
        public const string Quarantine = "Quarantine";
        public const string ProvisioningProfiles = "ProvisioningProfiles";
        public const string Packages = "Packages";
        public const string CustomAttributes = "CustomAttributes";
        public const string Security = "Security";
        public const string Exchange = "Exchange";
        public const string AdvancedConfiguration = "AdvancedConfiguration";
        public const string HealthAttestation = "HealthAttestation";
        public const string SoftwareUpdates = "SoftwareUpdates";
    }

    /// <summary>
    /// Keys are grouped by row kind: profile, profile package and profile configuration. Groups
    /// share some strings, such as "Name" and "Status", so they refer to the same key in different
    /// row kinds. ProfileInstallMethod reads the IsMandatory key.
    /// </summary>
    public static class SnapshotProfileKeys
    {
        public const string ProfileName = "Name";
        public const string ProfileStatus = "Status";
        public const string ProfileInstallMethod = "IsMandatory";
        public const string ProfileVersion = "VersionNumber";
        public const string ProfileAssignmentDate = "AssignmentDate";
        public const string ProfileRowType = "RowType";
        
        public const string ProfilePackageName = "Name";
        public const string ProfilePackageVersion = "Version";
        public const string ProfilePackageAssignmentDate = "AssignmentDate";
        public const string ProfilePackageStatus = "Status";

        public const string ProfileConfigurationsName = "Name";
        public const string ProfileConfigurationsStatus = "Status";
        public const string ProfileConfigurationsAssignmentDate = "AssignementDate";
        public const string ProfileConfigurationsDeviceConfigurationType = "DeviceConfigurationType";
        public const string ProfileConfigurationsType = "ConfigurationType";
        public const string ProfileConfigurationsSubtype = "Subtype";
    }
}
