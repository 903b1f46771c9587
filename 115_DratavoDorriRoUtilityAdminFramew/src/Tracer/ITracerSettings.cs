using Dratavo.DorriRo.Utility.Admin.Framework.Data;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Tracer;

public interface ITracerSettings
{
    DateTime ValidFrom { get; set; }
    DateTime ValidTo { get; set; }
    string Password { get; set; }
    Dictionary<string, CommServer> CommServers { get; set; }
    bool IsUpdate { get; set; }
}
