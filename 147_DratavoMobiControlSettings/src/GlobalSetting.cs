namespace Dratavo.MobiControl.Settings
{
    /// <summary>
    /// Please use these settings only if replacement with new approach (feature name + setting name) is impossible.
    /// </summary>
    [System.Obsolete("Please use these extensions for old settings, defined in GlobalSetting enum, " +
        "Use only if replacement with new approach (feature name + setting name) is impossible.")]
    public enum GlobalSetting
    {
        /// <summary>
        /// Format: Uri to management service device registration page. Values should start with http or https; required to
        /// ensure web based modules can provide correct links back to the management service.
        /// </summary>
        [System.Obsolete("Avoid this usage and use - RelativeUri from Dratavo.MobiControl.Server")]
        DeviceManagementAddress,

        /// <summary>
        /// Format: Network path to IIS folder for the management server webservices.
        /// </summary>
        [System.Obsolete("Avoid this usage and use - RelativeUri from Dratavo.MobiControl.Server")]
        ManagementServiceAddress,

        /// <summary>
        /// Format: Network path to IIS folder for the management server Enrollment webservices.
        /// </summary>
        [System.Obsolete("Avoid this usage and use - RelativeUri from Dratavo.MobiControl.Server")]
        DeviceEnrollmentAddress,

        /// <summary>
        /// Format: Network path to IIS folder for the management server Enrollment webservices.
        /// </summary>
        [System.Obsolete("Avoid this usage and use - RelativeUri from Dratavo.MobiControl.Server")]
        DeviceManagementServiceRoot,

        /// <summary>
        /// Format: IP address string of form xxx.xxx.xxx.xxx; identifies the Active Directory server.
        /// </summary>
        DomainControllerAddress,

        /// <summary>
        /// Format: String of form Domain\Username; identifies an AD admin user with sufficient privileges
        /// to read, create, and modify AD objects.
        /// </summary>
        DomainControllerUser,

        /// <summary>
        /// Format: String; password of the AD admin user.
        /// </summary>
        DomainControllerPassword,

        /// <summary>
        /// Format: String; population of SCEP Root CA Name
        /// </summary>
        [System.Obsolete("Please use RootCertificateServer*")]
        RootCertificate,

        /// <summary>
        /// Not in NameResolver, so the stored key is the member name itself.
        /// </summary>
        [System.Obsolete("Please use RootCertificateServer*")]
        RootPrivateKey,

        /// <summary>
        /// Unmapped; the stored key is "SCEPServerConfiguration".
        /// </summary>
        SCEPServerConfiguration,

        SCEPServerRootCAName,

        /// <summary>
        /// Format: Number, referencing current database model schema version.
        /// </summary>
        SchemaVersion,

        /// <summary>
        /// Format: TDB Number - Release version of MobiControl eg 8.01
        /// </summary>
        SystemVersion,

        /// <summary>
        /// Format: TDB A value used to store the system build number - for use with checking product patches.
        /// </summary>
        SystemBuildNumber,

        /// <summary>
        /// Format: Xml Settings for maintenance log
        /// </summary>
        LogMaintenanceSettings,

        /// <summary>
        /// Format: /W Mobile/W32/epocV?,/WC/W9x/W NT/WXP/WCE
        /// </summary>
        NonLicensePlatforms,

        /// <summary>
        /// Mapped to the constant "Aruba_Settings", not to the member name. Renaming the member
        /// leaves the stored key unchanged.
        /// </summary>
        ArubaSettings,
        IOSProfileSignerUseCustom,
        IOSProfileSignerCustomCertificateSave,
        IOSProfileSignerCustomPrivateKeySave,
        /// <summary>
        /// Unmapped, so the key is the member name. It stays readable through these helpers even
        /// though it is marked obsolete.
        /// </summary>
        [System.Obsolete("To be removed. Use IOptionsSnapshot<SolutionOptions>.Value.AdminEmail")]
        AdminContact,
        ConsoleSecurityLdapConnectionId,
        ProxyAddress,
        ProxyCredential,
        ProxyPassword,
        FileManagementFolder,
        FileManagementFolderLimit,
        /// <summary>
        /// Mapped by nameof, so renaming this member also renames its stored key.
        /// </summary>
        [System.Obsolete("Use IfCloudLogic.IsCloud(). IsCloud trait is role specific - IsCloud OctetStream " +
            "influences single role behaviour that should not be dependent on other roles. " +
            "Logic that useses this should go into role specific logic e.g. ManagementServiceConfigCenter.")]
        IsCloud,
        IOSProfileSigningUseTwoStepEnrollment,
        BesLink,
        PublishSystemCertificates,
        SslMode,
        IosProfileSigningCertificateId,
        IosIntermediateCertificateId,
        MobiControlClientRootCertificateId,
        RootVersionGuid,

        /// <summary>
        /// Format: Positive TimeSpan value to represent the timeout for requesting a location.
        /// </summary>
        LocateTimeout,
        /// <summary>
        /// Mapped by nameof, so the key follows the member name.
        /// </summary>
        UseSystemFilter,

        [System.Obsolete("Get rid of it - not a public setting.")]
        SSPCustomization,

        /// <summary>
        /// Format: Sets whether knox will *not* use play integrity api.
        /// </summary>

        [System.Obsolete("Not used since 19.0")]
        DisableKnox,
        /// <summary>
        /// Mapped to "CloudLinkCertId" through GlobalSettingConstants.
        /// </summary>
        MobiControlCloudLinkCertificateId,
        ConsoleSecurityLdapConnectionIds,

        /// <summary>
        /// If this setting is null or doesn't exist, this is the first time running command line tool
        /// to transform the database to support deployment server extensions for Password Caching and DataSet Inventory;
        /// otherwise, either it is not the first time running command line tool or this setting is resides
        /// in a clean install MobiControl 12.1 or later which means no need to run the command line tool.
        /// </summary>
        IsFirstTimeRunOnCleanInstallForDeploymentServerExtensions,
        /// <summary>
        /// Resolves to "MCAULastModificationMark", the same string as
        /// GlobalSettingConstants.MCAULastModificationMark.
        /// </summary>
        AdminUtilityLastModificationMark,
        RemoteControlTokenPassword,
        [System.Obsolete("Not used since 19.0")]
        KnoxBypassAttestation,
        /// <summary>
        /// Resolves to "SMTPTimeout" and is flagged for cached reads.
        /// </summary>
        SmtpTimeout,
        /// <summary>
        /// Mapped to a string literal and cached. Renaming the member does not move its key.
        /// </summary>
        SiteName,
        DefaultLanguage,
        [System.Obsolete("Not used since 19.0")]
        HideInactiveManagementServers,
        /// <summary>
        /// Unmapped; the stored key is "ProxySettings".
        /// </summary>
        ProxySettings,
        LdapUpdateFrequency,
        CacheSettings,
        SspEntryPoint,
        ManagementServiceUseHttps,
        ExcludeNotificationAtCheckIn,
        AndroidWorkSyncFrequency,
        SamsungElmConfiguration,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramServerSyncTimeOfDay,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramServerSyncInterval,

        [System.Obsolete("Not used since 19.0")]
        AndroidWorkDfcExclusions,

        [System.Obsolete("Not used since 19.0")]
        AndroidWorkPayloadExclusions,

        [System.Obsolete("Not used since 19.0")]
        Html5RemoteControl,
        AppleVolumePurchaseProgramServiceUrl,
        MapsUsed,
        AppleAppCatalogueShowUpdateButton,
        SearchButtonUsed,
        HideLicenseExpiryWarning,
        RcConMsg,
        CertificateRequestRetrySettings,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceActivationServiceUrl,
        BaiduToken,
        AcmUseLessRestrictiveSecurityChecks,
        /// <summary>
        /// Unmapped; the stored key is the member name.
        /// </summary>
        ManagementServicePath,
        RebuildIndex,
        MaintenanceLock,

        [System.Obsolete("Not used since 19.0, use to vppmaintenancestarttime redis key.")]
        IosVppMaintenanceStartTime,

        [System.Obsolete("Not used since 19.0")]
        EnableVppLicenseRemovalNotification,
        HealthAttestationServerEndpoint,

        [System.Obsolete("Not used since 19.0")]
        IosVppServiceUnavailableRetryAfter,
        EnableUiRouter,
        EnableMaintenanceServiceMS,
        FeatureTogglesCachingPeriod,
        DeviceTreeSettings,
        /// <summary>
        /// Unmapped; the stored key is the member name.
        /// </summary>
        McIdPFeatureEnabled,
        MultiServerIdpId,
        AppleDeviceEnrollmentProgramServiceUrl,
        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramDeviceFetchLimit,
        AppleDeviceEnrollmentSyncRequired,
        /// <summary>
        /// The stored key differs in case from the member name: "HelpDeskUrl" against HelpdeskUrl.
        /// </summary>
        HelpdeskUrl,
        HelpdeskUrlSuffix,
        HelpdeskUrlLegacySuffix,
        WindowsModernApplicationInstallTimeout,
        UnsupportedAgents,

        [System.Obsolete("Not used since 19.0")]
        ElasticSearchSettings,
        AvailableOSUpdatesScanIntervalInSeconds,
        MobiControlIdpCertificateId,
        MobiControlIdpClientCertificateId,
        VppMaxRequestSize,
        /// <summary>
        /// Unmapped; the stored key is "NotificationServiceUri".
        /// </summary>
        NotificationServiceUri,
        FipsEnabled,

        [System.Obsolete("Not used since 19.0")]
        OverrideUnsupportedViews,
        MaxSearchItems,
        /// <summary>
        /// Unmapped; the stored key is the member name.
        /// </summary>
        MarketPlaceUrl,
        ShowPromotionalContent,
        ElasticSearchUpgradeSyncNeeded,
        ElasticSearchUpgradeSyncStarted,
        IosAppCatalogRuleUpgradeStarted,
        DiscussionForumUrl,
        DratavoCentralUrl,
        DeleteIosCommandCutOffTime,
        AzureAdAuthenicationBaseAddress,
        AndroidFirmwareUpgradeMdmId,
        IsDummyFirmwareUpgradeEnabled,
        WindowsModernMdmCertificateValidityPeriod,
        WindowsModernAssociationCertificateValidityPeriod,
        [System.Obsolete("Not used since 19.0")]
        SsoConfigurationCleanupStarted,
        WindowsModernDeviceEnrollmentValidityPeriod,
        ItunesStoreUrl,
        PreviousSystemVersion,
        [System.Obsolete("Not used since 19.0")]
        AccessControlPolicy,
        [System.Obsolete("Not used since 19.0")]
        APNSTopicString,
        /// <summary>
        /// Shares the key "LBSLocateTimeout" with LocateTimeout. A save, read or delete through
        /// either member touches the same entry.
        /// </summary>
        [System.Obsolete("No longer used, replaced by LdapConnectionSettings")]
        DeviceLocateTimeout,

        [System.Obsolete("Not used since 19")]
        GlobalRemoteControlSettings,

        [System.Obsolete("Not used since 19")]
        GracePeriodExpiryDate,

        [System.Obsolete("Not used since 19")]
        InstallationId,
        [System.Obsolete("Not used since 19.0")]
        LocationServicesUsage,

        /// <summary>
        /// The Registration Code is the MC admin key.
        /// When an Alerts Service instance is successfully bound the solution is configured to use a DB connection string
        /// that is shared with MobiControl.
        /// As a result when we determine that the DB has already been configured for an alerts services so no further
        /// will be registered (the details will not be sent to the MC Licensing Service again).
        /// When this is read it is used to see:
        ///   1) If a reg code has previously been registered
        ///      a) if so we can see if its the same as one we are currently using
        ///         This check is used to help determine which settings approach/DB we wish to use for licensing
        /// </summary>
        [System.Obsolete("Not used since 19")]
        RegistrationCode,
        [System.Obsolete("Not used since 19")]
        SecurityState,
        ActivationServiceUrl,

        [System.Obsolete("Not used since 19.0")]
        ActivationServicePage,

        [System.Obsolete("Not used since 19.0")]
        ActivationManualActivationPage,
        ActivationId,
        ActivationDate,
        [System.Obsolete("Not used since 19")]
        DisableWelcomeScreen,
        [System.Obsolete("Not used since 19")]
        FileSyncFolderByMAC,
        [System.Obsolete("Not used since 19")]
        FileRepositoryRootFolder,
        [System.Obsolete("Not used since 19")]
        FileRepositoryName,
        /// <summary>
        /// Unmapped. This member and the two that follow use their own names as stored keys.
        /// </summary>
        UpdateCheck,
        LicenseUpdateCheck,
        Pfn,

        [System.Obsolete("Not used since 19.0")]
        DefaultAddDevicesRules,

        [System.Obsolete("Not used since 19.0")]
        LaunchPointUrlPath,

        [System.Obsolete("Not used since 19.0")]
        ProfileUrlPath,

        [System.Obsolete("Not used since 19.0")]
        BrandingIcon,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramCertificateId,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramConfiguration,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceEnrollmentProgramCursor,

        [System.Obsolete("Not used since 19.0")]
        MaxDeviceStatusReportRequestThroughput,

        SsoEntityId,

        [System.Obsolete("Not used since 19.0")]
        SspSecurity,

        [System.Obsolete("Not used since 19.0")]
        McIdPEntityId,

        [System.Obsolete("Not used since 19.0")]
        IosProfileCatalogSecurity,

        [System.Obsolete("Not used since 19.0")]
        AppleDeviceValidateApplicationsPeriodInHours,

        [System.Obsolete("Not used since 19.0")]
        SurfTargetTestEnv,

        [System.Obsolete("Not used since 19.0")]
        ConsoleIcon,

        [System.Obsolete("Not used since 19.0")]
        LoginIcon,
        AndroidDeviceMatchReenrollment,

        /// <summary>
        /// Unmapped. The marker here does not switch caching off; reads still follow the
        /// NameResolver flag for each member.
        /// </summary>
        [System.Obsolete("Not used since 19.0")]
        SettingsCacheOff,

        [System.Obsolete("Only needs to be read by MS")]
        AppleApplicationAutoUpdateMaxAttemptsCount,

        /// <summary>
        /// Unmapped. This member and the five that follow are stored under their member names and
        /// read without caching.
        /// </summary>
        SyslogConfiguration,
        DeviceStatDeleteBatchSettings,
        AndroidFirmwareUpgradeBaseServiceAddress,
        FederationMetadataUpgradeStarted,
        ItuneStoreB2BUrl,
        VppClientHttpRequestTimeOut,

        [System.Obsolete("Not used since 19.0")]
        FileListAgentRecordsUpToDate,

        [System.Obsolete("Not used since 19.0")]
        ElmAgentMigrationVisible,

        [System.Obsolete("Not used since 19.0")]
        IosClientCertificateValidationConfigured,

        [System.Obsolete("Not used since 19.0")]
        CertificateTransportPassword,

        [System.Obsolete("Not used since 19.0")]
        EnableAntiCsrfValidation,

        [System.Obsolete("Not used since 19.0")]
        MinimumSystemSpaceAllowedInMB,

        [System.Obsolete("Not used since 19.0")]
        AdsAdvancedPluginSettings,

        [System.Obsolete("Not used since 19.0")]
        AllowedAndroidType,

        [System.Obsolete("Not used since 19.0")]
        MultiUserTransitionStatusTimeOut,

        [System.Obsolete("Not used since 19.0")]
        AgentCompatibilityCacheRefreshIntervalInMins,

        [System.Obsolete("Not used since 19.0")]
        IosAppCatalogRuleVersionUpdateIntervalInHours,

        [System.Obsolete("Not used since 19.0")]
        AutoEnrollAdsPlugInCacheHours,

        [System.Obsolete("Not used since 19.0")]
        ExchangeMobileDevicesSyncConfiguration,

        [System.Obsolete("Not used since 19.0")]
        ExchangeAccessProcessConfiguration,
        /// <summary>
        /// Mapped to a dotted key, "AndroidEnterpriseMigration.UserAccountsEnabled", and cached.
        /// </summary>
        AndroidEnterpriseMigrationUserAccountsEnabled,
        /// <summary>
        /// Unmapped; the stored key is "MaintenanceStatus".
        /// </summary>
        MaintenanceStatus,

        [System.Obsolete("Not used since 19.0")]
        RemoteControlProfileStatus,

        [System.Obsolete("Not used since 19.0")]
        LockdownDigitalSignageImage,
        /// <summary>
        /// Unmapped, unlike LockdownDigitalSignageImage above; the stored key is the member name.
        /// </summary>
        LockdownDigitalSignageVideo,

        [System.Obsolete("Not used since 19.0")]
        LoginPageWarningToggle,

        [System.Obsolete("Not used since 19.0")]
        LoginPageWarningText
    }

    /// <summary>
    /// Persisted key strings used by NameResolver. Changing a value redirects reads and writes to a
    /// different stored entry.
    /// </summary>
    public static class GlobalSettingConstants
    {
        /// <summary>
        /// Resolved key of RegistrationCode.
        /// </summary>
        public const string RegistrationCode = "regcode";
        public const string InstallationId = "InstallationID";
        /// <summary>
        /// Same string as DeviceLocateTimeout below, so both members resolve to one stored entry.
        /// </summary>
        public const string LocateTimeout = "LBSLocateTimeout";
        /// <summary>
        /// The schema version is stored under the short key "version".
        /// </summary>
        public const string SchemaVersion = "version";
        public const string SystemVersion = "SharedFileVersion";
        public const string SystemBuildNumber = "SharedFileBuildNo";
        /// <summary>
        /// Same string as AdminUtilityLastModificationMark.
        /// </summary>
        public const string MCAULastModificationMark = "MCAULastModificationMark";
        public const string DeviceLocateTimeout = "LBSLocateTimeout";
        public const string GlobalRemoteControlSettings = "Global_RC_Settings";
        public const string GracePeriodExpiryDate = "GracePeriodExpDate";
        public const string LocationServicesUsage = "LBSConfig";
        public const string SecurityState = "SecFlags";
        public const string ActivationServiceUrl = "ActivationUrl";
        public const string ActivationServicePage = "ActivationPageActivation";
        public const string ActivationManualActivationPage = "ActivationPageManActivation";
        public const string DomainControllerAddress = "ADServer";
        public const string DomainControllerUser = "ADUser";
        public const string AndroidFirmwareUpgradeMdmId = "EFOTAMdmId";
        public const string MobiControlIdpClientCertificateId = "IdpClientCertId";
        public const string MobiControlIdpCertificateId = "IdpCertId";
        public const string MultiServerIdpId = "MultServerIdpConfiguration";
        public const string SmtpTimeout = "SMTPTimeout";
        public const string RemoteControlTokenPassword = "RCTokenPassword";
        public const string IsFirstTimeRunOnCleanInstallForDeploymentServerExtensions = "DSEFirstTimeRunOnCleanInstall";
        public const string AdminUtilityLastModificationMark = "MCAULastModificationMark";
        public const string MobiControlCloudLinkCertificateId = "CloudLinkCertId";
        public const string RootVersionGuid = "CAID";
        public const string MobiControlClientRootCertificateId = "SSLRootCA";
        public const string IosIntermediateCertificateId = "IosIntermediateCertId";
        public const string IosProfileSigningCertificateId = "IosProfileSigningCertId";
        public const string SslMode = "TLSMode";
        public const string IOSProfileSigningUseTwoStepEnrollment = "iOSProfileSigning_UseTwoStepEnrollment";
        public const string IOSProfileSignerCustomPrivateKeySave = "iOSProfileSigning_Custom_KeySave";
        public const string IOSProfileSignerCustomCertificateSave = "iOSProfileSigning_Custom_CertSave";
        public const string IOSProfileSignerUseCustom = "iOSProfileSigningUseCustom";
        public const string ArubaSettings = "Aruba_Settings";
        public const string LogMaintenanceSettings = "MLOG_Global_Settings";
        public const string PreviousSystemVersion = "PreviousVersion";
        public const string DomainControllerPassword = "ADPassword";
    }
}
