/*
 * Details shape for activity type id 1, holding two flags that default to false when absent.
 */
using System.Runtime.Serialization;
using StringLengths = System.ComponentModel.DataAnnotations.StringLengthAttribute;
using Required = System.ComponentModel.DataAnnotations.RequiredAttribute;
namespace Dratavo.DorriRo.Service.Ticket.Model;

public class NoteActivityDetails :IActivityEntityDetails
{
    [DataMember(Name="isPrivate")]
    public bool IsPrivate { get; set; }

    [DataMember(Name="isResolution")]
    public bool IsResolution { get; set; }
}
