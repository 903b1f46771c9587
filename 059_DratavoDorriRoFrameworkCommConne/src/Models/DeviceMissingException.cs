/*
 * Exception for a device that cannot be found, carrying its id and a message saying a sync is
 * required.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class DeviceMissingException : Exception
    {
        public string DeviceId { get; set; }

        /// <summary>
        /// This constructor and the message/inner constructor leave DeviceId null.
        /// </summary>
        public DeviceMissingException()
        {
        }

        public DeviceMissingException(string message, Exception inner) : base(message, inner)
        {
        }

        public DeviceMissingException(string deviceId) : base($"Device {deviceId} not found - Sync required")
        {
            DeviceId = deviceId;
        }
    }
}
