namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Defines Printer Admin Server Type supported by DRATAVO MobiControl
    /// </summary>
    public enum PrinterAdminServerType
    {
        Zebra = 1,
    }
}
