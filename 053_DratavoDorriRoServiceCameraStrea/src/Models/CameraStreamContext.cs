/*
 * Holds the state of one camera stream: its ids, parameters, camera and XVA, a channel carrying
 * its stream containers, and a cancellation token for stopping it. Each new context takes the next
 * XdsStreamId from a counter shared by all instances.
 */
using System.Threading.Channels;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models;

public class CameraStreamContext
{
    public int XdsStreamId { get; set; }
    public int XvaStreamId { get; set; }
    public Channel<StreamContainer> ContainerChannel { get; }
    public CancellationToken CancellationToken { get; }
    public StreamParameters? StreamParameters { get; set; }
    public IConnection? Connection { get; set; }
    public CameraInfo? CameraInfo { get; set; }
    public XvaInstance? Xva { get; set; }

    private readonly CancellationTokenSource _cancellationTokenSource;

    private static readonly object Lock = new();
    /// <summary>
    /// Ids stay in 1..255, which fits in one byte.
    /// </summary>
    private const int MaxStreamId = 255;
    private static int _streamId;

    public CameraStreamContext()
    {
        // One writer and several readers are allowed. The channel is unbounded, so writes never
        // wait for a reader.
        var channelOptions = new UnboundedChannelOptions
        {
            SingleReader = false,
            SingleWriter = true,
        };
        ContainerChannel = Channel.CreateUnbounded<StreamContainer>(channelOptions);
        _cancellationTokenSource = new CancellationTokenSource();
        CancellationToken = _cancellationTokenSource.Token;
        XdsStreamId = GetNextStreamId();
    }

    private static int GetNextStreamId()
    {
        // The lock makes increment and wrap a single step when several threads create contexts at
        // once.
        lock (Lock)
        {
            // Example: a counter at 254 gives 255, and at 255 the increment exceeds the maximum,
            // so 1 is returned. The first id ever issued is 1 because the counter starts at 0, and
            // ids repeat after 255 contexts.
            if (++_streamId > MaxStreamId)
            {
                _streamId = 1;
            }

            return _streamId;
        }
    }

    /// <summary>
    /// Cancels CancellationToken for everything observing it. A second call has no further effect.
    /// </summary>
    public async Task StopReceivingAsync()
    {
        await _cancellationTokenSource.CancelAsync();
    }
}
