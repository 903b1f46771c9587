/*
 * File reference used as details for activity type ids 2, 11 and 12, and as the element type of
 * DeviceCaptureActivityDetails.Files.
 */
using System.Runtime.Serialization;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace Dratavo.DorriRo.Service.Ticket.Model;

public class FileActivityDetails : IActivityEntityDetails
{
    [DataMember(Name = "fileId")] public string FileId { get; set; } = null!;

    [DataMember(Name = "fileName")]
    [StringLengths(256)]
    [Required]
    public string FileName { get; set; } = null!;

    /// <summary>
    /// A missing size deserializes as 0, which Required accepts because Required only rejects null.
    /// </summary>
    [DataMember(Name = "fileSize")]
    [Required]
    public long FileSize { get; set; }

    [DataMember(Name = "displayName")] public string? DisplayName { get; set; }

    [DataMember(Name = "thumbnail")] public string? Thumbnail { get; set; }
}
