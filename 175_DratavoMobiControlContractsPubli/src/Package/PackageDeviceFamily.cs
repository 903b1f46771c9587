namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// List of available device families identifiers
    /// </summary>
    public enum PackageDeviceFamily
    {
        All = 1,
        WindowsCE = 2,
        WindowsDesktop = 5,
        AndroidPlus = 6,
        WindowsPhone = 8,
        Printer = 10,
        Linux = 12,
    }
}
