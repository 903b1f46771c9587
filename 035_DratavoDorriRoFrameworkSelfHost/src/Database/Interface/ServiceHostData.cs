using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface
{
    [GeneratedCodeAttribute ( "NG Code Generator", "1.0" )]
    public class ServiceHostData
    {
        public int ServiceHostId { get; set; }
        public int HostId { get; set; }
        public string ServiceName { get; set; }
        public bool IsMaster { get; set; }
    }
}
