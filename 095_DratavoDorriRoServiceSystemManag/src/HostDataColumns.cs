namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    /// <summary>
    /// The updatable columns of a host, as flags naming the columns an update leaves alone.
    /// </summary>
    [System.Flags]
    public enum HostDataColumns
    {
        None = 0,
        Host = 1,
        Port = 2,
        CommPort = 4,
        Path = 8,
        Transport = 16,
        LastStartupDate = 32,
        LastPingDate = 64,
        HostPublicId = 128,
        OverrideValraNixUrl = 256,
        Status = 512,
    }
}
