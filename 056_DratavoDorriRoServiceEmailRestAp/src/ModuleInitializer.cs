using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Email.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Email.RestApi
{
    /// <summary>
    /// Initializes the Email Rest API module.
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes this module.
        /// </summary>
        public static void Initialize()
        {
            // Points the shared resource lookup at this module's Resources type, so text lookups
            // resolve against this module's localized strings.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
