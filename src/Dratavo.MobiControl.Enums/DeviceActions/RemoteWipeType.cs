namespace Dratavo.MobiControl.Enums.DeviceActions
{
    /// <summary>
    /// Kinds of remote wipe.
    /// </summary>
    public enum RemoteWipeType
    {
    }
}
