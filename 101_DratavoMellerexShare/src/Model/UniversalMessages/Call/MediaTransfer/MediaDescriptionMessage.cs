/*
 * Media transfer message in which both the call id and the media description are marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer
{
    public class MediaDescriptionMessage : MediaTransferMessage
    {
        [Required]
        public override Guid CallId { get; set; }

        /// <summary>
        /// Marked required here, while the base Validate simply skips a null description.
        /// </summary>
        [Required]
        public override RTCSessionDescription MediaDescription { get; set; }
    }
}
