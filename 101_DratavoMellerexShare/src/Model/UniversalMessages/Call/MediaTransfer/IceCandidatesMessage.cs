/*
 * Carries ICE candidates for a call.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer
{
    public class IceCandidatesMessage : CallMessage
    {
        /// <summary>
        /// Required only rejects a null sequence; an empty one passes.
        /// </summary>
        [Required]
        public IEnumerable<RTCIceCandidateInit> IceCandidates { get; set; }
    }
}
