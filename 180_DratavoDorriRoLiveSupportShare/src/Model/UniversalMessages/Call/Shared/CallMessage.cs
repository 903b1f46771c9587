/*
 * Base for all call messages; CallId is required and virtual, so subclasses can override it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

public class CallMessage : MellerexMessage
{
    [Required]
    public virtual Guid CallId { get; set; }
}
