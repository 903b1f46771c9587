/*
 * Flat holder pairing a registration code with an installation ID, with no serialization
 * attributes.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public class MCLicenseInfoModel
    {
        public string RegistrationCode { get; set; }

        public string InstallationId { get; set; }
    }
}
