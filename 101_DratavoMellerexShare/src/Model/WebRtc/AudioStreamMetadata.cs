/*
 * Models one call participant's media state for JSON: optional presenter and state numbers, and
 * flat lists of streams and tracks, each track with an id, kind, source type and int state.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.WebRtc
{
    public class CallParticipantMediaState
    {
        public Guid? PresenterId { get; set; }

        public int? StateId { get; set; }

        /// <summary>
        /// Both lists start empty, so a new instance, or one read from JSON that omits them, has
        /// empty lists rather than null.
        /// </summary>
        public System.Collections.Generic.List<MediaStreamState> Streams { get; set; } = new System.Collections.Generic.List<MediaStreamState>();

        public System.Collections.Generic.List<MediaTrackState> Tracks { get; set; } = new System.Collections.Generic.List<MediaTrackState>();
    }

    public class MediaStreamState
    {
        public string Id { get; set; }

        /// <summary>
        /// Unlike the lists above this has no initializer, so it stays null until set.
        /// </summary>
        public System.Collections.Generic.IEnumerable<MediaTrackState> Tracks { get; set; }
    }

    public class MediaTrackState
    {
        // id and kind mirror a MediaStreamTrack instance -> https://developer.mozilla.org/en-US/docs/Web/API/MediaStreamTrack
        public string Id { get; set; }

        /// <summary>
        /// audio/video
        /// </summary>
        public string Kind { get; set; }

        /// <summary>
        /// camera/screen. null if not set
        /// </summary>
        public string SourceType { get; set; }

        /// <summary>
        /// live/ended
        /// </summary>
        public int State { get; set; }
    }
}
