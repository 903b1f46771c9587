/*
 * Reads, updates and checks license details, each optionally scoped to a MobiControl connection
 * id.
 */
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.MobiControl
{
    public interface ILicenseDataProvider
    {
        Task<LicenseDetails?> GetLicenseDetailsAsync(int? mcConnectionId = null);
        Task UpdateLicenseDetailsAsync(LicenseDetails licenseDetails, int? mcConnectionId = null);

        Task<bool> CheckLicenseAsync(int? mcConnectionId = null);
    }
}
