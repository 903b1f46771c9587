namespace Dratavo.MobiControl.Enums.DeviceActions
{
    /// <summary>
    /// Kinds of message box a text message shows on a device.
    /// </summary>
    public enum DeviceMessageBoxType
    {
    }
}
