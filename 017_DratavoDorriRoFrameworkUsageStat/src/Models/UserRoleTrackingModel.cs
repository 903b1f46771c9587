/*
 * Serializable class for the user-role record, using an empty contract namespace and serializing
 * all three properties.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.UsageStatistics.Models
{
    [DataContract(Namespace = "")]
    public class UserRoleTrackingModel : IUserRoleTrackingModel
    {
        [DataMember]
        public string User { get; set; }
        [DataMember]
        public string Role { get; set; }
        [DataMember]
        public string SessionId { get; set; }
    }
}
