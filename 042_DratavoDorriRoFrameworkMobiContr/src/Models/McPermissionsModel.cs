/*
 * Permissions model that carries a single device ID, serialized under its property name.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McPermissionsModel
    {
        [DataMember]
        public string DeviceId { get; set; }
    }
}
