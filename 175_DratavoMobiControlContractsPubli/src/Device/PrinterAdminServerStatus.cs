namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Defines Printer Admin Server Status supported by DRATAVO MobiControl
    /// </summary>
    public enum PrinterAdminServerStatus
    {
        New = 0,
        Offline,
        Online,
        Deleted,
    }
}
