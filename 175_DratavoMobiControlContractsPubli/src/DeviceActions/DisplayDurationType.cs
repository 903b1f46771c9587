namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceActions
{
    /// <summary>
    /// Defines Display Duration Types used by Display Messages
    /// </summary>
    public enum DisplayDurationType
    {
        UntilPressOk = 0,
        For5Seconds = 5,
        For10Seconds = 10,
        For30Seconds = 30,
        For1Minute = 60,
        For5Minutes = 300,
        For10Minutes = 600
    }
}
