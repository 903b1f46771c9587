/*
 * Data contract naming an installed package by reference ID and the device family it belongs to.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McInstalledPkgInfo
    {
        [DataMember]
        public string ReferenceId { get; set; }

        [DataMember]
        public string DeviceFamily { get; set; }
    }
}
