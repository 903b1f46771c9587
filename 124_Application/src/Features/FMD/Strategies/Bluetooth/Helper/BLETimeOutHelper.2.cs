/*
 * Runs a one-shot timer that calls the supplied action when no signal arrives within the timeout,
 * in milliseconds. The timer starts disabled, so the countdown begins only at the first
 * SignalReceived, and each later call restarts it.
 */
using System.Timers;

namespace Application.Features.FMD.Strategies.Bluetooth.Helper
{
    public class BLETimeOutHelper : IDisposable
    {
        private readonly System.Timers.Timer _timer;
        private readonly Action _onTimeout;
        private readonly object _lock = new();

        public BLETimeOutHelper(int timeoutDuration, Action onTimeout)
        {
            _onTimeout = onTimeout;

            _timer = new System.Timers.Timer(timeoutDuration)
            {
                AutoReset = false,
                Enabled = false
            };
            _timer.Elapsed += HandleTimeout;
        }

        public void SignalReceived()
        {
            lock (_lock)
            {
                // Stopping before starting resets the full interval rather than letting the
                // running countdown continue.
                _timer.Stop();
                _timer.Start();
            }
        }

        private void HandleTimeout(object sender, ElapsedEventArgs e)
        {
            // Raised on a thread-pool thread, so the action runs off the caller's thread.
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
}
