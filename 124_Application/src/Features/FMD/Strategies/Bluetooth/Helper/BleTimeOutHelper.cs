/*
 * Runs a callback once no signal has arrived for the given number of milliseconds. The timer
 * starts stopped and fires only once per start. Each SignalReceived restarts the countdown, Stop
 * cancels it, and Dispose stops and releases the timer.
 */
using System.Timers;
using Timer = System.Timers.Timer;

namespace Application.Features.FMD.Strategies.Bluetooth.Helper;

public sealed class BleTimeOutHelper : IDisposable
{
    private readonly Timer _timer;
    private readonly Action _onTimeout;

    private readonly object _lock = new();

    public BleTimeOutHelper(int timeoutDuration, Action onTimeout)
    {

        _onTimeout = onTimeout;
        // The interval must be positive, or the Timer throws.
        _timer = new Timer(timeoutDuration)
        {
            AutoReset = false,
            Enabled = false,
        };
        _timer.Elapsed += HandleTimeout;
    }

    public void SignalReceived()
    {
        // Locked together with Stop, so a concurrent Stop lands wholly before or after the
        // restart, never between its two steps.
        lock (_lock)
        {
            _timer.Stop();
            _timer.Start();
        }
    }

    void HandleTimeout(object? sender, ElapsedEventArgs e)
    {
        // Runs on a thread-pool thread, not the caller's.
        _onTimeout?.Invoke();
    }

    public void Stop()
    {
        lock (_lock)
        {
            _timer.Stop();
        }
    }

    public void Dispose()
    {
        _timer?.Stop();
        _timer?.Dispose();
        GC.SuppressFinalize(this);
    }

}
