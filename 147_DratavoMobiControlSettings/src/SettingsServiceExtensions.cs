using System;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Settings
{
    /// <summary>
    ///     These extensions are designed for old settings, defined in GlobalSetting enum,
    ///     Use only if replacement with new approach (feature name + setting name) is impossible.
    /// </summary>
    [Obsolete("Please use these extensions for old settings, defined in GlobalSetting enum, " +
        "Use only if replacement with new approach (feature name + setting name) is impossible.")]
    public static class SettingsServiceExtensions
    {
        /// <summary>
        /// Reads a legacy setting as a string. For example, GlobalSetting.SiteName has an entry
        /// with caching on, so the call becomes GetSetting&lt;string&gt;(null, "SiteName",
        /// AllowCaching). GlobalSetting.ManagementServicePath has no entry, so it becomes
        /// GetSetting&lt;string&gt;(null, "ManagementServicePath", None).
        /// </summary>
        public static string GetSetting(this ISettingsService service, GlobalSetting setting)
        {
            // Extension methods can be invoked on a null receiver, so this check reports the bad
            // argument by name rather than letting the later service call fail with a
            // NullReferenceException.
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // Uses the full entry rather than just the name because only reads need the IsCached
            // flag; members without an entry come back with IsCached false.
            var settingInfo = setting.ResolveSettingInfo();

            return service.GetSetting<string>(null, settingInfo.Name, settingInfo.IsCached ? CachingOptions.AllowCaching : CachingOptions.None);
        }

        public static void SaveSetting(this ISettingsManagementService service, GlobalSetting setting, string value)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // The value, including null, goes to the service unchanged; no conversion or
            // validation happens in this wrapper.
            service.SaveSetting(null, setting.ResolveName(), value, ObfuscationOption.None);
        }

        /// <summary>
        /// Removes a legacy setting by its resolved name with a null feature, the same key that
        /// SaveSetting and GetSetting build for the same enum value.
        /// </summary>
        public static void DeleteSetting(this ISettingsManagementService service, GlobalSetting setting)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // DeviceLocateTimeout and LocateTimeout both resolve to the same stored string, so
            // deleting either removes the value the other one reads.
            service.DeleteSetting(null, setting.ResolveName());
        }

        /// <summary>
        /// Public so other code can build the same stored name the wrappers use. Mapped members may
        /// differ from their enum name: HelpdeskUrl resolves to HelpDeskUrl, SchemaVersion to
        /// version, and AndroidEnterpriseMigrationUserAccountsEnabled to
        /// AndroidEnterpriseMigration.UserAccountsEnabled.
        /// </summary>
        public static string ResolveName(this GlobalSetting setting)
        {
            // A failed lookup is normal for members without an entry, such as
            // ManagementServicePath, and is not treated as an error.
            if(!NameResolver.TryGetValue(setting, out var settingInfo))
            {
                // Enum ToString gives the member name, so the stored name equals the enum name. A
                // value cast from an integer with no matching member yields its number as text,
                // for example "9999", and that text is used as the setting name.
                return setting.ToString();
            }

            return settingInfo.Name;
        }

        /// <summary>
        /// Does the same lookup as ResolveName but returns the whole entry so GetSetting can read
        /// the caching flag. Both methods must keep the same fallback so that reads and writes of
        /// one member address the same stored name.
        /// </summary>
        private static SettingInfo ResolveSettingInfo(this GlobalSetting setting)
        {
            if (!NameResolver.TryGetValue(setting, out var settingInfo))
            {
                // The fallback entry uses the one-argument constructor, so unmapped members are
                // always read with CachingOptions.None.
                return new SettingInfo(setting.ToString());
            }
            return settingInfo;
        }

        /// <summary>
        /// Maps enum members to their stored names and caching flags. Entries built with nameof
        /// give the same name as the fallback, so for them only a true caching flag changes
        /// behaviour. The table is filled once during type initialization and is only read
        /// afterwards. Adding a key twice makes the dictionary's Add throw during type
        /// initialization, which leaves the whole class unusable. DeviceLocateTimeout and
        /// LocateTimeout map to equal strings and so share one stored value.
        /// </summary>
        private static readonly Dictionary<GlobalSetting, SettingInfo> NameResolver = new Dictionary<GlobalSetting, SettingInfo>
        {
            { GlobalSetting.DeviceLocateTimeout, new SettingInfo(GlobalSettingConstants.DeviceLocateTimeout) },
            { GlobalSetting.GlobalRemoteControlSettings, new SettingInfo(GlobalSettingConstants.GlobalRemoteControlSettings) },
            { GlobalSetting.GracePeriodExpiryDate, new SettingInfo(GlobalSettingConstants.GracePeriodExpiryDate) },
            { GlobalSetting.InstallationId, new SettingInfo(GlobalSettingConstants.InstallationId) },
            { GlobalSetting.LocationServicesUsage, new SettingInfo(GlobalSettingConstants.LocationServicesUsage) },
            { GlobalSetting.RegistrationCode, new SettingInfo(GlobalSettingConstants.RegistrationCode) },
            { GlobalSetting.SecurityState, new SettingInfo(GlobalSettingConstants.SecurityState) },
            { GlobalSetting.SiteName, new SettingInfo("SiteName", true) },
            { GlobalSetting.ActivationId, new SettingInfo("ActivationId") },
            { GlobalSetting.ActivationServiceUrl, new SettingInfo(GlobalSettingConstants.ActivationServiceUrl) },
            { GlobalSetting.ActivationServicePage, new SettingInfo(GlobalSettingConstants.ActivationServicePage) },
            { GlobalSetting.ActivationManualActivationPage, new SettingInfo(GlobalSettingConstants.ActivationManualActivationPage) },
            { GlobalSetting.ActivationDate, new SettingInfo("ActivationDate") },
            { GlobalSetting.NonLicensePlatforms, new SettingInfo("NonLicensePlatforms") },
            { GlobalSetting.DisableWelcomeScreen, new SettingInfo("DisableWelcomeScreen") },
            { GlobalSetting.FileSyncFolderByMAC, new SettingInfo("FileSyncFolderByMAC") },
            { GlobalSetting.FileRepositoryRootFolder, new SettingInfo("FileRepositoryRootFolder") },
            { GlobalSetting.FileRepositoryName, new SettingInfo("FileRepositoryName") },
            { GlobalSetting.DefaultAddDevicesRules, new SettingInfo("DefaultAddDevicesRules") },
            { GlobalSetting.BrandingIcon, new SettingInfo("BrandingIcon") },
            { GlobalSetting.ConsoleIcon, new SettingInfo(nameof(GlobalSetting.ConsoleIcon)) },
            { GlobalSetting.LoginIcon, new SettingInfo(nameof(GlobalSetting.LoginIcon)) },
            { GlobalSetting.SsoEntityId, new SettingInfo("SsoEntityId") },
            { GlobalSetting.SspSecurity, new SettingInfo("SspSecurity") },
            { GlobalSetting.AppleDeviceValidateApplicationsPeriodInHours, new SettingInfo(nameof(GlobalSetting.AppleDeviceValidateApplicationsPeriodInHours), true) },
            { GlobalSetting.SurfTargetTestEnv, new SettingInfo("SurfTargetTestEnv") },
            { GlobalSetting.AndroidDeviceMatchReenrollment, new SettingInfo("AndroidDeviceMatchReenrollment") },
            { GlobalSetting.DomainControllerAddress, new SettingInfo(GlobalSettingConstants.DomainControllerAddress) },
            { GlobalSetting.DomainControllerUser, new SettingInfo(GlobalSettingConstants.DomainControllerUser) },
            { GlobalSetting.DomainControllerPassword, new SettingInfo(GlobalSettingConstants.DomainControllerPassword) },
            { GlobalSetting.SchemaVersion, new SettingInfo(GlobalSettingConstants.SchemaVersion) },
            { GlobalSetting.SystemVersion, new SettingInfo(GlobalSettingConstants.SystemVersion, true) },
            { GlobalSetting.SystemBuildNumber, new SettingInfo(GlobalSettingConstants.SystemBuildNumber, true) },
            { GlobalSetting.PreviousSystemVersion, new SettingInfo(GlobalSettingConstants.PreviousSystemVersion)},
            { GlobalSetting.LogMaintenanceSettings, new SettingInfo(GlobalSettingConstants.LogMaintenanceSettings) },
            { GlobalSetting.ArubaSettings, new SettingInfo(GlobalSettingConstants.ArubaSettings) },
            { GlobalSetting.IOSProfileSignerUseCustom, new SettingInfo(GlobalSettingConstants.IOSProfileSignerUseCustom) },
            { GlobalSetting.IOSProfileSignerCustomCertificateSave, new SettingInfo(GlobalSettingConstants.IOSProfileSignerCustomCertificateSave) },
            { GlobalSetting.IOSProfileSignerCustomPrivateKeySave, new SettingInfo(GlobalSettingConstants.IOSProfileSignerCustomPrivateKeySave) },
            { GlobalSetting.ConsoleSecurityLdapConnectionId, new SettingInfo(nameof(GlobalSetting.ConsoleSecurityLdapConnectionId)) },
            { GlobalSetting.ConsoleSecurityLdapConnectionIds, new SettingInfo(nameof(GlobalSetting.ConsoleSecurityLdapConnectionIds)) },
            { GlobalSetting.ProxyAddress, new SettingInfo(nameof(GlobalSetting.ProxyAddress)) },
            { GlobalSetting.LdapUpdateFrequency, new SettingInfo(nameof(GlobalSetting.LdapUpdateFrequency), true) },
            { GlobalSetting.MaxSearchItems, new SettingInfo(nameof(GlobalSetting.MaxSearchItems), true) },
            { GlobalSetting.AndroidWorkSyncFrequency, new SettingInfo(nameof(GlobalSetting.AndroidWorkSyncFrequency), true) },
            { GlobalSetting.CacheSettings, new SettingInfo(nameof(GlobalSetting.CacheSettings), true) },
            { GlobalSetting.ProxyCredential, new SettingInfo(nameof(GlobalSetting.ProxyCredential)) },
            { GlobalSetting.ProxyPassword, new SettingInfo(nameof(GlobalSetting.ProxyPassword)) },
            { GlobalSetting.FileManagementFolder, new SettingInfo(nameof(GlobalSetting.FileManagementFolder)) },
            { GlobalSetting.FileManagementFolderLimit, new SettingInfo(nameof(GlobalSetting.FileManagementFolderLimit)) },
            { GlobalSetting.IsCloud, new SettingInfo(nameof(GlobalSetting.IsCloud)) },
            { GlobalSetting.IOSProfileSigningUseTwoStepEnrollment, new SettingInfo(GlobalSettingConstants.IOSProfileSigningUseTwoStepEnrollment) },
            { GlobalSetting.BesLink, new SettingInfo("BesLink") },
            { GlobalSetting.PublishSystemCertificates, new SettingInfo("PublishSystemCertificates") },
            { GlobalSetting.SslMode, new SettingInfo(GlobalSettingConstants.SslMode) },
            { GlobalSetting.IosProfileSigningCertificateId, new SettingInfo(GlobalSettingConstants.IosProfileSigningCertificateId) },
            { GlobalSetting.IosIntermediateCertificateId, new SettingInfo(GlobalSettingConstants.IosIntermediateCertificateId) },
            { GlobalSetting.MobiControlClientRootCertificateId, new SettingInfo(GlobalSettingConstants.MobiControlClientRootCertificateId) },
            { GlobalSetting.RootVersionGuid, new SettingInfo(GlobalSettingConstants.RootVersionGuid) },
            { GlobalSetting.LocateTimeout, new SettingInfo(GlobalSettingConstants.LocateTimeout) },
            { GlobalSetting.UseSystemFilter, new SettingInfo(nameof(GlobalSetting.UseSystemFilter)) },
            { GlobalSetting.SSPCustomization, new SettingInfo("SSPCustomization") },
            { GlobalSetting.MobiControlCloudLinkCertificateId, new SettingInfo(GlobalSettingConstants.MobiControlCloudLinkCertificateId) },
            { GlobalSetting.AdminUtilityLastModificationMark, new SettingInfo(GlobalSettingConstants.AdminUtilityLastModificationMark) },
            { GlobalSetting.IsFirstTimeRunOnCleanInstallForDeploymentServerExtensions, new SettingInfo(GlobalSettingConstants.IsFirstTimeRunOnCleanInstallForDeploymentServerExtensions) },
            { GlobalSetting.RemoteControlTokenPassword, new SettingInfo(GlobalSettingConstants.RemoteControlTokenPassword) },
            { GlobalSetting.SmtpTimeout, new SettingInfo(GlobalSettingConstants.SmtpTimeout, true) },
            { GlobalSetting.CertificateRequestRetrySettings, new SettingInfo(nameof(GlobalSetting.CertificateRequestRetrySettings), true) },
            { GlobalSetting.DefaultLanguage, new SettingInfo(nameof(GlobalSetting.DefaultLanguage), true) },
            { GlobalSetting.SspEntryPoint, new SettingInfo("SspEntryPoint") },
            { GlobalSetting.ManagementServiceUseHttps, new SettingInfo("ManagementServiceUseHttps") },
            { GlobalSetting.ExcludeNotificationAtCheckIn, new SettingInfo(nameof(GlobalSetting.ExcludeNotificationAtCheckIn), true) },
            { GlobalSetting.SamsungElmConfiguration, new SettingInfo(nameof(GlobalSetting.SamsungElmConfiguration), true) },
            { GlobalSetting.AppleVolumePurchaseProgramServiceUrl, new SettingInfo(nameof(GlobalSetting.AppleVolumePurchaseProgramServiceUrl)) },
            { GlobalSetting.MapsUsed, new SettingInfo(nameof(GlobalSetting.MapsUsed), true) },
            { GlobalSetting.DeviceTreeSettings, new SettingInfo(nameof(GlobalSetting.DeviceTreeSettings), true) },
            { GlobalSetting.SearchButtonUsed, new SettingInfo(nameof(GlobalSetting.SearchButtonUsed), true) },
            { GlobalSetting.AppleAppCatalogueShowUpdateButton, new SettingInfo(nameof(GlobalSetting.AppleAppCatalogueShowUpdateButton), true) },
            { GlobalSetting.HideLicenseExpiryWarning, new SettingInfo(nameof(GlobalSetting.HideLicenseExpiryWarning), true) },
            { GlobalSetting.RcConMsg, new SettingInfo(nameof(GlobalSetting.RcConMsg), true) },
            { GlobalSetting.BaiduToken, new SettingInfo(nameof(GlobalSetting.BaiduToken), true) },
            { GlobalSetting.DeviceManagementAddress, new SettingInfo(nameof(GlobalSetting.DeviceManagementAddress), true) },
            { GlobalSetting.RebuildIndex, new SettingInfo(nameof(GlobalSetting.RebuildIndex)) },
            { GlobalSetting.EnableMaintenanceServiceMS, new SettingInfo(nameof(GlobalSetting.EnableMaintenanceServiceMS)) },
            { GlobalSetting.FeatureTogglesCachingPeriod, new SettingInfo(nameof(GlobalSetting.FeatureTogglesCachingPeriod), true) },
            { GlobalSetting.MaintenanceLock, new SettingInfo(nameof(GlobalSetting.MaintenanceLock)) },
            { GlobalSetting.EnableUiRouter, new SettingInfo(nameof(GlobalSetting.EnableUiRouter)) },
            { GlobalSetting.HealthAttestationServerEndpoint, new SettingInfo(nameof(GlobalSetting.HealthAttestationServerEndpoint)) },
            { GlobalSetting.MultiServerIdpId, new SettingInfo(GlobalSettingConstants.MultiServerIdpId) },
            { GlobalSetting.AppleDeviceEnrollmentProgramServiceUrl, new SettingInfo(nameof(GlobalSetting.AppleDeviceEnrollmentProgramServiceUrl)) },
            { GlobalSetting.AppleDeviceEnrollmentSyncRequired, new SettingInfo(nameof(GlobalSetting.AppleDeviceEnrollmentSyncRequired)) },
            { GlobalSetting.HelpdeskUrl, new SettingInfo("HelpDeskUrl") },
            { GlobalSetting.HelpdeskUrlSuffix, new SettingInfo(nameof(GlobalSetting.HelpdeskUrlSuffix)) },
            { GlobalSetting.HelpdeskUrlLegacySuffix, new SettingInfo(nameof(GlobalSetting.HelpdeskUrlLegacySuffix)) },
            { GlobalSetting.WindowsModernApplicationInstallTimeout, new SettingInfo(nameof(GlobalSetting.WindowsModernApplicationInstallTimeout)) },
            { GlobalSetting.AvailableOSUpdatesScanIntervalInSeconds, new SettingInfo(nameof(GlobalSetting.AvailableOSUpdatesScanIntervalInSeconds), true) },
            { GlobalSetting.UnsupportedAgents, new SettingInfo(nameof(GlobalSetting.UnsupportedAgents)) },
            { GlobalSetting.AcmUseLessRestrictiveSecurityChecks, new SettingInfo(nameof(GlobalSetting.AcmUseLessRestrictiveSecurityChecks), true) },
            { GlobalSetting.MobiControlIdpCertificateId, new SettingInfo(GlobalSettingConstants.MobiControlIdpCertificateId, true) },
            { GlobalSetting.MobiControlIdpClientCertificateId, new SettingInfo(GlobalSettingConstants.MobiControlIdpClientCertificateId, true) },
            { GlobalSetting.VppMaxRequestSize, new SettingInfo(nameof(GlobalSetting.VppMaxRequestSize)) },
            { GlobalSetting.FipsEnabled, new SettingInfo(nameof(GlobalSetting.FipsEnabled), true) },
            { GlobalSetting.ShowPromotionalContent, new SettingInfo(nameof(GlobalSetting.ShowPromotionalContent), true) },
            { GlobalSetting.ElasticSearchUpgradeSyncNeeded, new SettingInfo(nameof(GlobalSetting.ElasticSearchUpgradeSyncNeeded)) },
            { GlobalSetting.ElasticSearchUpgradeSyncStarted, new SettingInfo(nameof(GlobalSetting.ElasticSearchUpgradeSyncStarted)) },
            { GlobalSetting.IosAppCatalogRuleUpgradeStarted, new SettingInfo(nameof(GlobalSetting.IosAppCatalogRuleUpgradeStarted)) },
            { GlobalSetting.DeleteIosCommandCutOffTime, new SettingInfo(nameof(GlobalSetting.DeleteIosCommandCutOffTime), true) },
            { GlobalSetting.AzureAdAuthenicationBaseAddress, new SettingInfo(nameof(GlobalSetting.AzureAdAuthenicationBaseAddress)) },
            { GlobalSetting.AndroidFirmwareUpgradeMdmId, new SettingInfo(GlobalSettingConstants.AndroidFirmwareUpgradeMdmId, true) },
            { GlobalSetting.IsDummyFirmwareUpgradeEnabled, new SettingInfo(nameof(GlobalSetting.IsDummyFirmwareUpgradeEnabled)) },
            { GlobalSetting.WindowsModernMdmCertificateValidityPeriod, new SettingInfo(nameof(GlobalSetting.WindowsModernMdmCertificateValidityPeriod), true) },
            { GlobalSetting.WindowsModernAssociationCertificateValidityPeriod, new SettingInfo(nameof(GlobalSetting.WindowsModernAssociationCertificateValidityPeriod), true) },
            { GlobalSetting.WindowsModernDeviceEnrollmentValidityPeriod, new SettingInfo(nameof(GlobalSetting.WindowsModernDeviceEnrollmentValidityPeriod), true) },
            { GlobalSetting.ItunesStoreUrl, new SettingInfo(nameof(GlobalSetting.ItunesStoreUrl)) },
            { GlobalSetting.DeviceStatDeleteBatchSettings, new SettingInfo(nameof(GlobalSetting.DeviceStatDeleteBatchSettings)) },
            { GlobalSetting.AndroidEnterpriseMigrationUserAccountsEnabled, new SettingInfo("AndroidEnterpriseMigration.UserAccountsEnabled", true) },
            { GlobalSetting.RemoteControlProfileStatus, new SettingInfo(nameof(GlobalSetting.RemoteControlProfileStatus)) },
            { GlobalSetting.LoginPageWarningToggle, new SettingInfo(nameof(GlobalSetting.LoginPageWarningToggle)) },
            { GlobalSetting.LoginPageWarningText, new SettingInfo(nameof(GlobalSetting.LoginPageWarningText)) },
        };

        /// <summary>
        /// Immutable pair of stored name and caching flag held in NameResolver; the flag is read
        /// only by GetSetting.
        /// </summary>
        private class SettingInfo
        {
            /// <summary>
            /// Leaves IsCached at its default false, so settings built this way are read without
            /// caching.
            /// </summary>
            public SettingInfo(string name)
            {
                Name = name;
            }

            /// <summary>
            /// Used for entries whose reads should pass CachingOptions.AllowCaching, such as
            /// SiteName and SystemVersion.
            /// </summary>
            public SettingInfo(string name, bool isCached)
            {
                Name = name;
                IsCached = isCached;
            }

            /// <summary>
            /// Passed to the service as the setting argument, always together with a null feature.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// In GetSetting, true maps to CachingOptions.AllowCaching and false maps to
            /// CachingOptions.None.
            /// </summary>
            public bool IsCached { get; }
        }
    }
}
