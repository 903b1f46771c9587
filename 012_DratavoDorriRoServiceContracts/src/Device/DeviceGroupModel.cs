namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// A device group of the device server: its path, name and reference id.
    /// </summary>
    public partial class DeviceGroupModel
    {
        public string Path { get; set; }

        public string Name { get; set; }

        public string ReferenceId { get; set; }
    }
}
