/*
 * Initialize passes this assembly's Resources type to
 * DratavoResourceManager.ReplaceResourcesResourceManager, which is the module's only setup step.
 */
using Dratavo.DorriRo.Framework.Configuration.Properties;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Configuration
{
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
