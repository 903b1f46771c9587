/*
 * Bundles one stream session with an id drawn from a process-wide counter, plus the optional ONVIF
 * client and media profile used for PTZ, and a cancellation source that ends container forwarding.
 */
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.RTSP;

namespace Dratavo.DorriRo.VideoAgent;

public class CameraStreamSessionContext
{
    private const int MaxStreamId = 255;
    private static readonly object StreamIdLock = new();
    private static int _currentStreamId;

    public CancellationTokenSource CancellationTokenSource { get; set; } = new();

    public CameraStreamSessionContext(IStreamSession streamSession, IOnvifClient? onvifClient = null, MediaProfileContext? onvifMediaProfile = null)
    {
        StreamSession = streamSession;
        StreamId = GetNextStreamId();
        StreamSession.StreamId = StreamId;

        OnvifClient = onvifClient;
        OnvifMediaProfile = onvifMediaProfile;
    }

    public int StreamId { get; init; }

    public IStreamSession StreamSession { get; }

    public IOnvifClient? OnvifClient { get; }

    public MediaProfileContext? OnvifMediaProfile { get; }

    /// <summary>
    /// Ids run from 1 to 255 under a lock. After 255 the counter restarts: 255 increments to 256,
    /// the counter is reset, and 1 is returned.
    /// </summary>
    private static int GetNextStreamId()
    {
        lock (StreamIdLock)
        {
            var newStreamId = ++_currentStreamId;

            if (newStreamId > MaxStreamId)
            {
                _currentStreamId = 1;
            }

            return _currentStreamId;
        }
    }
}
