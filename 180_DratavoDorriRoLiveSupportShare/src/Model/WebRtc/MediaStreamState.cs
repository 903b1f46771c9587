/*
 * A stream id with its tracks; Tracks has no default value and may be null.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

public class MediaStreamState
{
    public IEnumerable<MediaTrackState> Tracks { get; set; }

    public string Id { get; set; }
}
