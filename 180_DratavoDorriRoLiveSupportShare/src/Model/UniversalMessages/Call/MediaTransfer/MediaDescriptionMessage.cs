/*
 * Overrides both inherited members to mark them required, so a missing media description fails
 * Required validation, whereas the base type's own check lets a null description through.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;

public class MediaDescriptionMessage : MediaTransferMessage
{
    [Required]
    public override Guid CallId { get; set; }
    [Required]
    public override RTCSessionDescription MediaDescription { get; set; }
}
