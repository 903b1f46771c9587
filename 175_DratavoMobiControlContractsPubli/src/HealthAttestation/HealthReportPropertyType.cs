namespace Dratavo.MobiControl.Contracts.PublicApi.HealthAttestation
{
    /// <summary>
    /// Enum for the Windows Device Health Attestation Report Property types
    /// </summary>
    public enum HealthReportPropertyType
    {
        /// <summary>
        /// Unknown property
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Issued
        /// </summary>
        Issued = 1,

        /// <summary>
        /// AIK Present
        /// </summary>
        AikPresent = 2,

        /// <summary>
        /// Reset Count
        /// </summary>
        ResetCount = 3,

        /// <summary>
        /// Restart Count
        /// </summary>
        RestartCount = 4,

        /// <summary>
        /// DEP Policy
        /// </summary>
        DepPolicy = 5,

        /// <summary>
        /// BitLocker Status
        /// </summary>
        BitLockerStatus = 6,

        /// <summary>
        /// Boot Manager Revocation List Version
        /// </summary>
        BootManagerRevListVersion = 7,

        /// <summary>
        /// Code Integrity Revocation List Version
        /// </summary>
        CodeIntegrityRevListVersion = 8,

        /// <summary>
        /// Secure Boot Enabled
        /// </summary>
        SecureBootEnabled = 9,

        /// <summary>
        /// Boot Debugging Enabled
        /// </summary>
        BootDebuggingEnabled = 10,

        /// <summary>
        /// OS Kernel Debugging Enabled
        /// </summary>
        OsKernelDebuggingEnabled = 11,

        /// <summary>
        /// Code Integrity Enabled
        /// </summary>
        CodeIntegrityEnabled = 12,

        /// <summary>
        /// Test Signing Enabled
        /// </summary>
        TestSigningEnabled = 13,

        /// <summary>
        /// Safe Mode
        /// </summary>
        SafeMode = 14,

        /// <summary>
        /// Windows PreInstallation Environment
        /// </summary>
        WinPreInstallationEnvironment = 15,

        /// <summary>
        /// ELAM Driver Loaded
        /// </summary>
        ElamDriverLoaded = 16,

        /// <summary>
        /// VSM Enabled
        /// </summary>
        VsmEnabled = 17,

        /// <summary>
        /// PCR Index 0
        /// </summary>
        Pcr0 = 18,

        /// <summary>
        /// CI Policy Hash
        /// </summary>
        CodeIntegrityPolicyHash = 19,

        /// <summary>
        /// SBCP Policy Hash
        /// </summary>
        SbcpPolicyHash = 20,

        /// <summary>
        /// Secure Boot Configuration Hash
        /// </summary>
        SecureBootConfigurationHash = 21,

        /// <summary>
        /// Boot Revocation List Information
        /// </summary>
        BootRevListInfo = 22,

        /// <summary>
        /// OS Revocation List Information
        /// </summary>
        OsRevListInfo = 23,

        /// <summary>
        /// Boot App SVN
        /// </summary>
        BootAppSvn = 24,

        /// <summary>
        /// Boot Manager SVN
        /// </summary>
        BootManagerSvn = 25,

        /// <summary>
        /// CI Policy required for validation of measurements
        /// </summary>
        CIPolicy = 26
    }
}
