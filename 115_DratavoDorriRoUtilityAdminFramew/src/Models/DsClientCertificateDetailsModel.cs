namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>The DS client certificate DorriRo uses towards MobiControl.</summary>
public class DsClientCertificateDetailsModel
{
    public string Thumbprint { get; set; }
    public DateTime Expires { get; set; }
    public DateTime LastUpdated { get; set; }
    public bool AutoUpdate { get; set; }
}
