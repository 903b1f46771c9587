/*
 * Initialize hands this module's Resources type to
 * DratavoResourceManager.ReplaceResourcesResourceManager, the only work this static class does.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.RemoteControl.RestApi.Properties;

namespace Dratavo.DorriRo.Service.RemoteControl.RestApi
{
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
            DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
        }
    }
}
