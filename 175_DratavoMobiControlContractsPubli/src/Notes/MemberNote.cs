namespace Dratavo.MobiControl.Contracts.PublicApi.Notes
{
    /// <summary>
    /// Represents a note that is a member of a device(s) (and group of devices)
    /// </summary>
    public class MemberNote : Note
    {
        /// <summary>
        /// Represents the name of device that this note belongs to
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Represents the unique identifier for the device
        /// </summary>
        public string DeviceId { get; set; }
    }
}
