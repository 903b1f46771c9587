using System.Threading;
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.RTSP;
using SharpOnvifClient.Media;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// A camera's media stream session context.
/// </summary>
public class CameraStreamSessionContext
{
    /// <summary>
    /// Shared by all instances so IDs are unique across managers, not just within one.
    /// </summary>
    private static readonly object StreamIdLock = new object();
    /// <summary>
    /// Starts at 0 and wraps from 255 back to 0, so only 256 distinct IDs exist; 256 sessions later
    /// an ID repeats.
    /// </summary>
    private static byte _currentStreamId;
    
    /// <summary>
    /// Gets or sets the cancellation token source, used to cancel operations associated with the stream.
    /// </summary>
    public CancellationTokenSource? CancellationTokenSource { get; set; } = new CancellationTokenSource();

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraStreamSessionContext" /> class.
    /// </summary>
    /// <param name="streamSession">Camera stream session instance.</param>
    /// <param name="onvifClient">ONVIF client instance.</param>
    /// <param name="mediaProfile">ONVIF media profile.</param>
    public CameraStreamSessionContext(IStreamSession streamSession, OnvifClient? onvifClient = null, Profile? mediaProfile = null)
    {
        StreamSession = streamSession;
        StreamId = GetNextStreamId();
        // Pushes the assigned ID into the session so the session and its context agree.
        StreamSession.StreamId = StreamId;
        OnvifClient = onvifClient;
        MediaProfile = mediaProfile;
    }
    
    /// <summary>
    /// The stream ID within DorriRo VideoAgent.
    /// </summary>
    public byte StreamId { get; }

    /// <summary>
    /// The camera's stream session.
    /// </summary>
    public IStreamSession StreamSession { get; }
    
    /// <summary>
    /// The camera's ONVIF client instance, if available.
    /// </summary>
    public OnvifClient? OnvifClient { get; }
    
    /// <summary>
    /// The camera's media profile, if available.
    /// </summary>
    public Profile? MediaProfile { get; set; }

    /// <summary>
    /// Gets the next XVA stream ID to be assigned for a new camera stream session.
    /// </summary>
    private static byte GetNextStreamId()
    {
        lock (StreamIdLock)
        {
            var newStreamId = _currentStreamId;
            // Byte arithmetic is unchecked by default, so incrementing 255 yields 0 instead of
            // throwing.
            ++_currentStreamId;
            return newStreamId;
        }
    }
}
