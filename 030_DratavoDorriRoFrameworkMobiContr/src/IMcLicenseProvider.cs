/*
 * Returns MobiControl license info, which forceRefresh can request afresh.
 */
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Framework.MobiControl;

public interface IMcLicenseProvider
{
    Task<McLicenseInfo> GetLicenseInfo(bool forceRefresh = false);
}
