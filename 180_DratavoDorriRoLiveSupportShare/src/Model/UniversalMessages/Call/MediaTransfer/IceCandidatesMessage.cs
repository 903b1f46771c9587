/*
 * Sends ICE candidates for a call; Required rejects a null collection but accepts an empty one.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;

public class IceCandidatesMessage : CallMessage
{
    [Required]
    public IEnumerable<RTCIceCandidateInit> IceCandidates { get; set; }
}
