/*
 * Points DratavoResourceManager at the resource manager of this assembly's generated Resources
 * type, so resource lookups made through it after Initialize runs are served from this assembly's
 * strings.
 */
using Microsoft.Extensions.Configuration;
using Prism.Ioc;
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public static class ModuleInitializer
{
    /// <summary>
    /// Has no guard and keeps no state of its own, so calling it more than once repeats the same
    /// replacement.
    /// </summary>
    public static void Initialize()
    {
        DratavoResourceManager.ReplaceResourcesResourceManager(
            typeof(Properties.Resources));
    }
}
