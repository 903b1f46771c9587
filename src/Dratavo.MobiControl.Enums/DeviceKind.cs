namespace Dratavo.MobiControl.Enums
{
    /// <summary>
    /// Kinds of managed devices.
    /// </summary>
    public enum DeviceKind
    {
        AndroidGeneric,
        AndroidPlus,
        AndroidKnox,
        AndroidForWork,
        AndroidElm,
        Apple,
        Mac,
        Linux
    }
}
