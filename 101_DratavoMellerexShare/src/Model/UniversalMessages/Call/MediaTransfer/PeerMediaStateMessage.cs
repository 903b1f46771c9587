/*
 * Describes one peer's media state in a call, with an optional presenter id, stream and track
 * state collections and an optional state id, adding to the CallMessage fields.
 */
using System;
using System.Collections.Generic;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer
{
    public class PeerMediaStateMessage : CallMessage
    {
        public Guid? PresenterId { get; set; }
        public IEnumerable<MediaStreamState> Streams { get; set; }
        public IEnumerable<MediaTrackState> Tracks { get; set; }
        public int? StateId { get; set; }
    }
}
