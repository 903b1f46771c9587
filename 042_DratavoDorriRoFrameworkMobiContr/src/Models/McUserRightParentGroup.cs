/*
 * Parent group a right inherits from: group name and whether that group allows it.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McUserRightParentGroup
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsAllowed { get; set; }
    }
}
