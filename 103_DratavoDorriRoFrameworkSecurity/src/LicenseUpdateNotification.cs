/*
 * Pairs an MC registration code with an MC installation id.
 */
namespace Dratavo.DorriRo.Framework.Security
{
    public class LicenseUpdateNotification
    {
        public string McRegCode { get; set; }

        public string McInstallationId { get; set; }
    }
}
