/*
 * Reports a peer's media state in a call: an optional presenter, stream and track states, and an
 * optional state id.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;

public class PeerMediaStateMessage : CallMessage
{
    public Guid? PresenterId { get; set; }
    public IEnumerable<MediaStreamState> Streams { get; set; }
    public IEnumerable<MediaTrackState> Tracks { get; set; }
    public int? StateId { get; set; }
}
