namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// An action for the device server to run on a device (or on a comma-separated list of devices
    /// in a batch): the action's JSON as the device server takes it.
    /// </summary>
    public class DeviceAction
    {
        public string DeviceId { get; set; }

        public string ActionInfo { get; set; }
    }

    /// <summary>
    /// A check-in request for a comma-separated list of devices.
    /// </summary>
    public class CheckinAction
    {
        public string DeviceIds { get; set; }

        public bool OverrideCheckinThrottle { get; set; }

        public bool? WatchForCheckin { get; set; }

        public int? TimeoutInMilliseconds { get; set; }
    }

    /// <summary>
    /// A device, an action for it and the action's state (JSON), for a compatibility check in context.
    /// </summary>
    public class DeviceKindActionContextInfo
    {
        public string DeviceId { get; set; }

        public string DesiredAction { get; set; }

        public string ActionInfo { get; set; }
    }

    /// <summary>
    /// What a remote-control session to a device needs: the device server's data and the address to connect to.
    /// </summary>
    public class RemoteControlModel
    {
        public object Data { get; set; }

        public string Uri { get; set; }
    }

    /// <summary>
    /// The remote-control permissions (a bit field) the user holds on a device.
    /// </summary>
    public class RemoteControlPermissionsModel
    {
        public string DeviceId { get; set; }

        public long Permissions { get; set; }
    }
}
