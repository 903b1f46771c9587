/*
 * User group entry: the wire field Name fills GroupName, and GroupKind keeps its own name through
 * nameof.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class MobiControlUserGroup
    {
        [DataMember(Name = "false")]
        public bool IsInherited { get; set; }

        [DataMember(Name = "Name")]
        public string GroupName { get; set; }

        [DataMember(Name = nameof(GroupKind))]
        public string GroupKind { get; set; }
    }
}
