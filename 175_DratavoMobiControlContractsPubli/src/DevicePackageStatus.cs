/*
 * Package states: each negative value from -1 to -16 is a failure reason, zero is Installed, 1 to
 * 3 are install-side states, and 100 and 101 are uninstall states. A test such as value < 0
 * therefore picks out failures.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DevicePackageStatus
    {
        AnotherVersionAlreadyInstalled = -16,

        CircularDependency = -15,

        NotSupported = -14,

        PrescriptAbort = -13,

        MissingDependency = -12,

        UserAborted = -11,

        InvalidPackage = -10,

        IncompatiblePlatform = -9,

        InsufficientFreeSpace = -8,

        DuplicatedPackage = -7,

        LowerVersion = -6,

        FileIO = -5,

        CreateFile = -4,

        PackageFileNotFound = -3,

        CommunicationError = -2,

        FailedToInstall = -1,

        Installed = 0,

        PendingInstall = 1,

        ForceInstall = 2,

        Downloaded = 3,

        Uninstalled = 100,

        PendingUninstall = 101
    }
}
