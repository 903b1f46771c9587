/*
 * Single permission answer, read from a camelCase hasPermission field; false if the field is
 * absent.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McPermission
    {
        [DataMember(Name = "hasPermission")]
        public bool HasPermission { get; set; }
    }
}
