using System;

namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// The outcome of a device check-in request.
    /// </summary>
    public enum DeviceCheckinResultType
    {
        CheckedIn,
        Forced,
        Scheduled,
        Failed,
        Unresponsive,
        Error
    }

    /// <summary>
    /// A device check-in request's result, as published in "Device.Checkin.Completed".
    /// </summary>
    public class DeviceCheckinResult
    {
        public string DeviceId { get; set; }

        public DeviceCheckinResultType Result { get; set; }

        public DateTime LastCheckinTime { get; set; }

        public string Description { get; set; }
    }
}
