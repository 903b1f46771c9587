using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.TorreRel.Providers
{
    /// <summary>
    /// The value of the DorriRo management-server application extension registered with TorreRel:
    /// the public DorriRo address, the MobiControl entity ids (default connection first) and the hosts.
    /// </summary>
    public class DorriroApplicationExtensionDetails
    {
        public string DorriroInstance { get; set; }

        public List<string> MobiControlEntityIds { get; set; }

        public List<DorriroManagementServer> DorriRoManagementServers { get; set; }
    }
}
