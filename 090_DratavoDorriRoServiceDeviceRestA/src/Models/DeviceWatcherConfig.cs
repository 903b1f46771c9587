/*
 * Carries one integer timeout setting, with no unit or default given here.
 */
namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    public class DeviceWatcherConfig
    {
        public int Timeout { get; set; }
    }
}
