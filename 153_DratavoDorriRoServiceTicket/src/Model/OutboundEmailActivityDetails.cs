/*
 * Details shape for activity type id 4, holding only a status of up to 20 characters and a body,
 * with no subject or sender fields.
 */
using System.Runtime.Serialization;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace Dratavo.DorriRo.Service.Ticket.Model;

public class OutboundEmailActivityDetails : IActivityEntityDetails
{
    [DataMember(Name = "status")]
    [StringLengths(20)]
    [Required]
    public string Status { get; set; } = null!;

    [DataMember(Name = "body")]
    [Required]
    public string Body { get; set; } = null!;
}
