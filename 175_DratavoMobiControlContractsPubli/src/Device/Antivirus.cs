/*
 * Data contract for a device's antivirus state: a definitions version string and three nullable
 * long values for the last quarantine emptying, definition update and virus scan.
 */
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement")]
    public class Antivirus
    {
        [DataMember]
        public string AntivirusDefinitionsVersion { get; set; }

        [DataMember]
        public long? LastEmptyQuarantine { get; set; }

        [DataMember]
        public long? LastVirusDefUpdate { get; set; }

        [DataMember]
        public long? LastVirusScan { get; set; }
    }
}
