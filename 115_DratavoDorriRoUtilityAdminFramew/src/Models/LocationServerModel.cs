using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>The location server's primary and alternate URL and its client certificate.</summary>
public class LocationServerModel
{
    /// <summary>Always two entries: primary and alternate (null when not set).</summary>
    public Uri[] Urls { get; } = new Uri[2];

    public X509Certificate2 ClientCertificate { get; set; }
}
