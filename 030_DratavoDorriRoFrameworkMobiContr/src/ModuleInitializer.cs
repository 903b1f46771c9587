using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Properties;

namespace Dratavo.DorriRo.Framework.MobiControl
{
    /// <summary>
    /// Provides a single point to initialize MobiControl.
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        public static void Initialize()
        {
            // Points the shared resource lookup at this assembly's resources, so it must run
            // before any validation message from this module is resolved.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
