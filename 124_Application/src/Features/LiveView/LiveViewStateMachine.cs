/*
 * Keeps the live-view session lifecycle on top of the data store, which holds all state. Adding a
 * session registers it, optionally adds the Wi-Fi access-point topic, and seeds each topic with
 * the store's current result.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Primitives;

namespace Application.Features.LiveView;

public sealed class LiveViewStateMachine : ILiveViewStateMachine
{
    private readonly ILiveViewDataStore _dataStore;

    public bool HasSessions() => _dataStore.SessionCount() > 0;

    public LiveViewStateMachine(ILiveViewDataStore dataStore)
    {
        _dataStore = dataStore;
    }

    public void AddSession(LvStart start)
    {
        var session = LvSession.FromLvStart(start);
        _dataStore.Register(session);
        // Both the derived session and the raw start message are registered with the store.
        _dataStore.Register(start);

        if (start.IsNetTrackEnable)
        {
            _dataStore.InjectDisplayTopic(start.SessionId, StandardMonitorKind.WIFI_AVAILABLE_ACCESS_POINTS);
        }

        // Seeds each topic's display with whatever result the store already holds, so a new
        // session can show data before the next collection.
        foreach (TopicIn topic in session.Topics)
        {
            session.PushDisplayTopicResult(
                topic.ToTopicIdentifier(),
                _dataStore.GetResult(topic)
            );
        }
    }

    public void RemoveSession(SessionId id)
    {
        _dataStore.UnRegister(id);
    }

    public void ToggleSession(SessionId id)
    {
        _dataStore.ToggleState(id);
    }
}
