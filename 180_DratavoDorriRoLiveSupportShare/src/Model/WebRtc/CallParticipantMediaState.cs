/*
 * Media state of one participant; Streams and Tracks start as empty lists rather than null, so
 * items can be added right away.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

public class CallParticipantMediaState
{
    public Guid? PresenterId { get; set; }

    public int? StateId { get; set; }

    public List<MediaStreamState> Streams { get; set; } = new List<MediaStreamState>();

    public List<MediaTrackState> Tracks { get; set; } = new List<MediaTrackState>();
}
