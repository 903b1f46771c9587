/*
 * Details shape that ActivityEntityConverter builds for activity type id 7. It records the device
 * ids, the snapshot time, the device and connection names, the capture type and a family value,
 * and it keeps the snapshot content as free-form JSON.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Service.Contracts.Activity;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace Dratavo.DorriRo.Service.Ticket.Model;

public class DeviceSnapshotActivityDetails : IActivityEntityDetails
{
    [DataMember(Name = "deviceId")] public string DeviceId { get; set; }
    [DataMember(Name = "mcDeviceId")] public string McDeviceId { get; set; }
    [DataMember(Name = "snapshotDate")] public DateTime SnapshotDate { get; set; }
    [DataMember(Name = "deviceName")]
    [StringLengths(1000)]
    [Required]
    public string DeviceName { get; set; } = null!;
    /// <summary>
    /// The connection id is an int here, while AssociatedDevice holds it as a nullable byte.
    /// </summary>
    [DataMember(Name = "mcConnectionId")] public int McConnectionId { get; set; }
    [DataMember(Name = "mcConnectionName")]
    [StringLengths(100)]
    public string McConnectionName { get; set; }
    [DataMember(Name = "isDefaultConnection")]
    public bool IsDefaultConnection { get; set; }
    [DataMember(Name = "captureType")]
    public DeviceCaptureActivityTypes CaptureType { get; set; }
    [DataMember(Name = "family")]
    public string Family { get; set; }
    /// <summary>
    /// IsSaved is held as a string, not a bool.
    /// </summary>
    [DataMember(Name = "isSaved")]
    public string IsSaved { get; set; }
    /// <summary>
    /// Kept as a raw JObject, so its inner structure is not checked when it is deserialized.
    /// </summary>
    [DataMember(Name = "data")]
    public JObject? Data { get; set; }
}
