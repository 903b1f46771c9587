/*
 * Data contract pairing an asset's type, carried on the wire as "Type", with its reference id.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McAsset
    {
        [DataMember(Name = "Type")]
        public string AssetType { get; set; }

        [DataMember]
        public string RefId { get; set; }
    }
}
