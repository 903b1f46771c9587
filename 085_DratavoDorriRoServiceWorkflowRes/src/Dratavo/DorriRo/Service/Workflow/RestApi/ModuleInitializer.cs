/*
 * Passes this module's Resources type to DratavoResourceManager.ReplaceResourcesResourceManager
 * whenever the static Initialize method is called.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Workflow.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Workflow.RestApi;

public static class ModuleInitializer
{
    public static void Initialize()
    {
        DratavoResourceManager.ReplaceResourcesResourceManager(typeof(Resources));
    }
}
