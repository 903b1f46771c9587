/*
 * Base class for device-finding strategies. Subclasses implement start, find, stop and data
 * access, and they push live results through OnFeedLive to the listener set by StartListener.
 */
using Application.Features.FMD.AbstractionLayer.Models;

namespace Application.Features.FMD.AbstractionLayer.Abstractions;

public abstract class FindingStrategy
{
    private IFinderListener? _finderListener;

    public abstract Task Start(string trackMode, CancellationToken token);

    public abstract Task FindDevice(Device device);

    public abstract Task Stop(CancellationToken token);

    public abstract object GetData();

    public abstract void FeedLiveData(object data);

    public void StartListener(IFinderListener finderListener)
    {
        _finderListener = finderListener;
    }

    protected void OnFeedLive(FinderData data)
    {
        // Until StartListener is called, fed data is silently dropped.
        _finderListener?.OnReceive(data);
    }
}
