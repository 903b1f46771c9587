/*
 * Tracks whether the client named PRIDARA.Service is connected and publishes that state as the
 * IsDorriroConnected event while events are enabled. Connections from that name raise a counter
 * and disconnections lower it. The flag clears only when the counter reaches zero.
 */
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Transform.Interfaces;

namespace PanasonicSocket.controller
{
    internal sealed class DorriroStatusHandler(ITransmitter @event, ILogger<DorriroStatusHandler> logger) : IEventFeature
    {
        private readonly ILogger<DorriroStatusHandler> _logger = logger;
        private readonly ITransmitter _event = @event;

        private int _connectionCount = 0;
        private bool _isConnected = false;
        private bool _isEnabled = false;

        public void OnConnected(string name)
        {
            _logger.LogDebug("{Client} has connected", name);
            if (name == "PRIDARA.Service")
            {
                _connectionCount++;
                _isConnected = true;
            }

            SentStatusEvent();
        }

        public void OnDisconnected(string name)
        {
            _logger.LogDebug("{Client} has disconnected", name);
            if (name == "PRIDARA.Service")
            {
                _connectionCount--;
            }

            // Checked on every disconnect. Two connects followed by one disconnect leave the count
            // at 1 and the status true; the second disconnect brings it to 0 and false.
            if (_connectionCount == 0)
            {
                _isConnected = false;
            }

            SentStatusEvent();
        }

        public override void StartEvent(List<string> features)
        {
            _isEnabled = true;
            // Sends the current state at once, so a new subscriber need not wait for the next
            // connection change.
            SentStatusEvent();
        }

        public override void StopEvent(List<string> features)
        {
            _isEnabled = false;
        }

        private void SentStatusEvent()
        {
            _logger.LogDebug("Sending connection status: {Status}", _isConnected);
            if (_isEnabled)
            {
                _event.SendEvent(Utils.Constants.IsDorriroConnected, _isConnected);
            }
        }
    }
}
