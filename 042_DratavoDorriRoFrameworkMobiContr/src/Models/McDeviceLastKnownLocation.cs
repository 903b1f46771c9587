/*
 * Data contract for a device's last reported position. Latitude, longitude, speed and heading are
 * doubles, and the collection timestamp is a string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McDeviceLastKnownLocation
    {
        [DataMember]
        public string DeviceId { set; get; }

        [DataMember]
        public double Latitude { set; get; }

        [DataMember]
        public double Longitude { set; get; }

        [DataMember]
        public double Speed { set; get; }

        [DataMember]
        public double Heading { set; get; }

        /// <summary>
        /// Kept as text, so deserialization does no date parsing or time zone handling.
        /// </summary>
        [DataMember]
        public string CollectionTimestamp { set; get; }
    }
}
