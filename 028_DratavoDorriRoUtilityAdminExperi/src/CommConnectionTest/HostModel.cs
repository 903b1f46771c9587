namespace Dratavo.DorriRo.Utility.Admin.Experimental.CommConnectionTest;

/// <summary>
/// ServerType is "LANDANIX" or "XDS"; HostId is either a byte id or a Guid, kept as text.
/// </summary>
public class HostModel
{
    public string ServerType { get; set; } = null!;
    public string HostId { get; set; } = null!;
    public string Host { get; set; } = null!;
    public int CommPort { get; set; }
}
