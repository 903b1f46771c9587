namespace Dratavo.MobiControl.Enums.DeviceActions
{
    /// <summary>
    /// Ways an Apple software update is applied.
    /// </summary>
    public enum IosUpdateType
    {
    }
}
