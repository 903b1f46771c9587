/*
 * Details shape for activity type id 3. It carries the subject (up to 255 characters), the status
 * (up to 20), the body, the sender's name and address, and whether the body is HTML.
 */
using System.Runtime.Serialization;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace Dratavo.DorriRo.Service.Ticket.Model;

public class InboundEmailActivityDetails : IActivityEntityDetails
{
    [DataMember(Name = "subject")]
    [StringLengths(255)]
    [Required]
    public string Subject { get; set; } = null!;

    [DataMember(Name = "status")]
    [StringLengths(20)]
    [Required]
    public string Status { get; set; } = null!;

    [DataMember(Name = "body")]
    [Required]
    public string Body { get; set; } = null!;

    [DataMember(Name = "sender")]
    [Required]
    public string Sender { get; set; } = null!;

    [DataMember(Name = "senderEmail")]
    [Required]
    public string SenderEmail { get; set; } = null!;

    /// <summary>
    /// Defaults to false; Required cannot fail on a non-nullable bool.
    /// </summary>
    [DataMember(Name = "isHtml")]
    [Required]
    public bool IsHtml { get; set; } = false!;

}
