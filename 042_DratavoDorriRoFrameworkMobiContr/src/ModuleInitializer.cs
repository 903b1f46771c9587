/*
 * Exposes one entry point that passes this assembly's Resources type to
 * DratavoResourceManager.ReplaceResourcesResourceManager.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client.Properties;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    public static class ModuleInitializer
    {
        /// <summary>
        /// Initializes the module.
        /// </summary>
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
