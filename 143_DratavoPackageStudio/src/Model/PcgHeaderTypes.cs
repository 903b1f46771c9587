namespace Dratavo.PackageStudio.Model
{
    /// <summary>
    /// Header type codes the package generator server (130) writes into <see cref="PackageMetadata"/>.
    /// </summary>
    public enum PackageTypes : ushort
    {
        UNSPECIFIED = 0
    }

    public enum ProcessorTypes : ushort
    {
        ALL_OR_DONT_CARE = 0
    }

    public enum PlatformTypes : ushort
    {
        ANDROID_ALL = PackagePlatformType.Android,
        WINDOWS_DESKTOP = PackagePlatformType.WindowsDesktop,
        LINUX_ALL = PackagePlatformType.Linux
    }
}
