namespace Dratavo.MobiControl.Contracts.PublicApi.Schema
{
    public class DeviceConfigurationSchema
    {
        public string Name { get; set; }

        public bool IsAdvanced { get; set; }
    }
}
