using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    /// <summary>
    /// Supplies license data for the active connection.
    /// </summary>
    public interface IMcLicenseDataProvider
    {
        /// <summary>
        /// Get the license information for the Active Mobicontrol connection.
        /// </summary>
        Task<McLicenseData> GetMcLicenseAsync();
    }
}
