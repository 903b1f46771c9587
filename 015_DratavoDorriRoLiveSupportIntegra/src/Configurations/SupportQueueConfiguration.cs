/*
 * Combines a support queue with its per-role permission items, an optional McConnectionId and a
 * device profile filter; the controller returns this shape on read and accepts it on update.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations
{
    public class SupportQueueConfiguration
    {
        public SupportQueue Queue { get; set; }
        public IEnumerable<SupportQueuePermissionItem> Permissions { get; set; }
        public int? McConnectionId { get; set; }
        public string DeviceProfileFilter { get; set; }
    }
}
