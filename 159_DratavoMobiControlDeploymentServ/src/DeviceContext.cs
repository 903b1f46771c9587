using System.Threading;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a device connection context with associated metadata.
    /// </summary>
    public class DeviceContext : ConnectionContext
    {
        /// <summary>
        /// 0 when unlocked and 1 when locked, changed only with Interlocked so the lock works
        /// across threads.
        /// </summary>
        private int _deviceLocked;

        /// <summary>
        /// Gets the device Id.
        /// </summary>
        public string DeviceId { get; private set; }

        public bool IsDeviceLocked => _deviceLocked != 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceContext" /> class.
        /// </summary>
        /// <param name="connection">The connection to a device.</param>
        /// <param name="deviceId">Device Id.</param>
        public DeviceContext(ICommConnection connection, string deviceId) : base(connection)
        {
            DeviceId = deviceId;
        }

        /// <summary>
        /// True only for the caller that moves the flag from 0 to 1; while the device is locked
        /// every other caller gets false.
        /// </summary>
        public bool LockDevice()
        {
            return (Interlocked.CompareExchange(ref _deviceLocked, 1, 0) == 0);
        }

        public void UnlockDevice()
        {
            // Clears the flag only if it is set; unlocking an unlocked device does nothing.
            Interlocked.CompareExchange(ref _deviceLocked, 0, 1);
        }

        /// <summary>
        /// Disconnects the communication connection.
        /// </summary>
        public override void Disconnect()
        {
            // Removes the context through the shared server instance, so it depends on
            // Server.Instance being this context's server.
            Server.Instance.Devices.Remove(Connection);
            base.Disconnect();
        }
    }
}
