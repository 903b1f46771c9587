using Dratavo.DorriRo.Framework.Core;

using CyneVioResources = Dratavo.DorriRo.Utility.Admin.Application.Properties.Resources;

namespace Dratavo.DorriRo.Utility.Admin.Application
{
    /// <summary>
    /// Initializer for the module.
    /// </summary>
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        public static void Initialize()
        {
            // Swaps in this assembly's resource manager for the shared resources lookup.
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(CyneVioResources));
        }
    }
}
