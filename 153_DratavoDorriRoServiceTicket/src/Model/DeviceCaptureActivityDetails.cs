/*
 * Details shape that ActivityEntityConverter builds for activity type ids 6, 8 and 9. It holds the
 * device's id and name, the connection name, whether that connection is the default, the capture
 * type and a nested list of FileActivityDetails. StringLengths and Required are aliases for the
 * DataAnnotations validation attributes.
 */
using System.Runtime.Serialization;
using Dratavo.DorriRo.Service.Contracts.Activity;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace Dratavo.DorriRo.Service.Ticket.Model;

public class DeviceCaptureActivityDetails
    : IActivityEntityDetails
{
    [DataMember(Name = "deviceId")] public string DeviceId { get; set; }

    [DataMember(Name = "deviceName")]
    [StringLengths(1000)]
    [Required]
    public string DeviceName { get; set; } = null!;

    [DataMember(Name = "mcConnectionName")]
    [StringLengths(100)]
    public string McConnectionName { get; set; } = null!;

    [DataMember(Name = "isDefaultConnection")]
    public bool IsDefaultConnection { get; set; }

    [DataMember(Name = "captureType")]
    public DeviceCaptureActivityTypes CaptureType { get; set; }

    [DataMember(Name = "files")]
    public IEnumerable<FileActivityDetails> Files { get; set; } = null!;

    /// <summary>
    /// ZipFileName and ZipFileSize have no DataMember name, unlike the other members; ZipFileSize
    /// defaults to 0.
    /// </summary>
    public string? ZipFileName { get; set; }

    public long ZipFileSize { get; set; }
}
