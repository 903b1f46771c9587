namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// What the device server's group tree tells of a group besides its path and name.
    /// </summary>
    public partial class DeviceGroupModel
    {
        public string Icon { get; set; }

        public string Kind { get; set; }

        public int? DevicesCount { get; set; }
    }
}
