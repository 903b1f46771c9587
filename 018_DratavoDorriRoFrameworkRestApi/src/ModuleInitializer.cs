/*
 * Hands this assembly's Resources type to DratavoResourceManager when the module loads, before any
 * other code in the assembly runs.
 */
using System.Runtime.CompilerServices;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Properties;

namespace Dratavo.DorriRo.Framework.RestApi;

public static class ModuleInitializer
{
    //Make sure only 1 ModuleInitializer per DLL.
    [ModuleInitializer]
    public static void Initialize()
    {
        DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
    }
}
