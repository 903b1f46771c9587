using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// A Remote Control Session Model
    /// </summary>
    [DataContract]
    public class RemoteControlSessionModel
    {
        /// <summary>
        /// Session Id
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Device Id
        /// </summary>
        [DataMember(Name = "deviceId")]
        [Required]
        public string? DeviceId { get; set; }

        /// <summary>
        /// MobiControl connection Id
        /// </summary>
        [DataMember(Name = "mcConnectionId")]
        [Required]
        public int McConnectionId { get; set; }

        /// <summary>
        /// The host Id
        /// </summary>
        [DataMember(Name = "hostId")]
        [Required]
        public Guid HostId { get; set; }

        /// <summary>
        /// The start time in UTC
        /// </summary>
        [DataMember(Name = "StartTime")]
        public DateTime? StartTime { get; set; }
    }
}
