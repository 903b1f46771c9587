using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Search parameters. Family and FilterId are nullable, so null leaves them unset.
    /// </summary>
    [DataContract]
    public class McSearchDevicesRequest
    {
        [DataMember]
        public string Pattern { get; set; }

        /// <summary>
        /// ID of the group under which the query will be performed.
        /// </summary>
        [DataMember]
        public string GroupId { get; set; }

        [DataMember]
        public int? Family { get; set; }

        [DataMember]
        public int? FilterId { get; set; }

        /// <summary>
        /// Not nullable, so 0 is sent when it is not set.
        /// </summary>
        [DataMember]
        public int CriteriaSource { get; set; }

        [DataMember]
        public string CustomDataKey { get; set; }
    }
}
