/*
 * One user right: a permission with its allowed flag, role, asset and the parent groups it
 * inherits from, each carrying its own allowed flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McUserRightDetails
    {
        [DataMember]
        public string Permission { get; set; }

        [DataMember]
        public bool IsAllowed { get; set; }

        [DataMember]
        public IEnumerable<McUserRightParentGroup> InheritsFrom { get; set; }

        [DataMember]
        public string Role { get; set; }

        [DataMember]
        public McAsset Asset { get; set; }
    }
}
