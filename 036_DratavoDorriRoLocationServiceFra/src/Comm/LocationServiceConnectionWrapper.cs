/*
 * Wraps another location service client and debounces its connection state. Each report, whether
 * from the inner client's event or from the result of a service lookup, is stored as pending and
 * published only after it has held for the timeout; a report matching the current state disarms
 * the timer, so a brief flap raises nothing. The lock guards IsConnected and the pending state,
 * which are shared between the reporting path and the timer callback.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

using System.Threading;

public class LocationServiceConnectionWrapper : ILocationServiceClient
{
    private readonly ILocationServiceClient _client;
    private readonly ITimer _timer;
    private readonly TimeSpan _timeout;
    private readonly object _lock = new();
    private bool _pendingState;

    public bool IsConnected { get; private set; }

    public LocationServiceClientId ClientId => _client.ClientId;

    public event EventHandler<bool>? OnServiceConnectionChanged;

    public LocationServiceConnectionWrapper(ILocationServiceClient client, TimeProvider timeProvider, TimeSpan timeout)
    {
        // The timer starts disarmed (infinite due time and period) and is only armed by
        // OnConnectionChanged.
        _timer = timeProvider.CreateTimer(OnTimeout, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        _timeout = timeout;

        _client = client;
        // The starting state is copied before subscribing, so the first event is compared against
        // the inner client's real state.
        IsConnected = _client.IsConnected;
        _client.OnServiceConnectionChanged += OnConnectionChanged;
    }

    public Task<TService?> GetService<TService>(Guid locationId) where TService : class => ((ILocationServiceClient)this).GetService<TService>();

    public async Task<TService?> GetService<TService>(int serverId) where TService : class
    {
        var service = await _client.GetService<TService>(serverId);
        // A lookup result doubles as a connection signal, with null meaning disconnected. For
        // example, if the wrapper is connected and a lookup returns null, the timer is armed; a
        // non-null lookup before the timeout disarms it, and IsConnected stays true.
        OnConnectionChanged(this, service is not null);
        return service;
    }

    private void OnConnectionChanged(object? sender, bool isConnected)
    {
        bool immediate;
        lock (_lock)
        {
            _pendingState = isConnected;
            immediate = !_timer.Change(IsConnected == isConnected ? Timeout.InfiniteTimeSpan : _timeout, Timeout.InfiniteTimeSpan);
        }

        if (immediate)
        {
            // When Change reports that it could not update the timer, the pending state is applied
            // at once instead.
            OnTimeout(null);
        }
    }

    private void OnTimeout(object? _)
    {
        // Stores the last reported state; a callback that fires after that state already
        // matches the current one changes nothing.
        bool state;
        lock (_lock)
        {
            if (IsConnected == _pendingState)
            {
                return;
            }

            IsConnected = _pendingState;
            state = IsConnected;
        }

        // The event is raised outside the lock, so handlers do not run while other reports are
        // blocked.
        OnServiceConnectionChanged?.Invoke(this, state);
    }
}
