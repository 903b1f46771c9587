/*
 * Reports a license-expired flag with an optional device id and details text.
 */
namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    public class LicenseExpiredContract
    {
        public bool LicenseExpired { get; set; }
        public string? DeviceId { get; set; }
        public string? Details { get; set; }
    }
}
