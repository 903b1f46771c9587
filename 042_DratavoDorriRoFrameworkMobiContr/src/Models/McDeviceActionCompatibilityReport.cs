/*
 * Data contract reporting how a device action fared across devices. It lists incompatible groups
 * with their reasons, ids denied by permission, and ids that are compatible and accessible, plus a
 * nullable combined count of the incompatible or not permitted.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceActionCompatibilityReport
    {
        [DataMember]
        public IEnumerable<McDeviceIncompatibilityItem> Incompatible { get; set; }

        [DataMember]
        public IEnumerable<string> ActionPermissionDenied { get; set; }

        [DataMember]
        public IEnumerable<string> CompatibleAccessibleDevices { get; set; }

        [DataMember]
        public int? TotalIncompatibleOrNotPermitted { get; set; }
    }
}
