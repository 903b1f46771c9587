namespace Dratavo.MobiControl.Enums
{
    /// <summary>
    /// Device families that profiles and group settings target.
    /// </summary>
    public enum DeviceFamily
    {
    }
}
