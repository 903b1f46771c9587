namespace Dratavo.MobiControl.Enums.DeviceActions
{
    /// <summary>
    /// Kinds of Windows licence update.
    /// </summary>
    public enum UpdateLicenseType
    {
    }
}
