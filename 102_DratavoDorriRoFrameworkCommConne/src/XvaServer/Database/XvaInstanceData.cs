using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;

[GeneratedCode("NG Code Generator", "1.0")]
public class XvaInstanceData
{
    public int Id { get; set; }

    public Guid ComponentId { get; set; }

    public string HostName { get; set; }

    public bool IsRunning { get; set; }

    public string? AppVersion { get; set; }

    public string? Fqdn { get; set; }
}
