/*
 * Device search request with camelCase wire names for group path, filter, order, subgroup flag and
 * skip/take paging.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McPublicDevicesSearchRequest
    {
        [DataMember(Name = "groupPath")]
        public string GroupPath { get; set; }

        [DataMember(Name = "filter")]
        public string Filter { get;set; }
        
        [DataMember(Name = "includeSubgroups")]
        public bool IncludeSubgroups { get; set; }

        [DataMember(Name = "order")]
        public string Order { get;set; }

        [DataMember(Name = "skip")]
        public int Skip { get; set; }

        [DataMember(Name = "take")]
        public int Take { get; set; }
        /// <summary>
        /// Has no DataMember, so serializers honoring the data contract leave it out of the request
        /// body.
        /// </summary>
        public string DeviceName { get; set; }
    }
}
