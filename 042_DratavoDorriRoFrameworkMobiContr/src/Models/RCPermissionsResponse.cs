/*
 * Response carrying one RCPermissions flag value, read from the RemoteControlPermissions field.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class RCPermissionsResponse
    {
        [DataMember]
        public RCPermissions RemoteControlPermissions { get; set; }
    }
}
