using System.Diagnostics.CodeAnalysis;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardEventMonitors;

/// <summary>
/// Forwards each foreground-app change as its title, only while subscribed.
/// </summary>
public sealed class ForegroundEventMonitor
    : IEventMonitor<ForegroundAppInfo>
{
    private readonly ILiveViewDataStore _dataStore;

    private bool _isSubscribed;

    public ForegroundEventMonitor(
        ILiveViewDataStore dataStore)
    {
        _dataStore = dataStore;
    }

    public void Subscribe(CancellationToken token)
    {
        _isSubscribed = true;
    }

    public void OnEvent(ForegroundAppInfo args)
    {
        if (_isSubscribed == false)
        {
            return;
        }
        
        var topic = new TopicIdentifier {
            Kind = StandardMonitorKind.ForegroundEvent
        };
        var result = new LiveViewResult(args.Title);
        _dataStore.PushResult(topic, result);
    }

    public void UnSubscribe(CancellationToken token)
    {
        _isSubscribed = false;
    }
}
