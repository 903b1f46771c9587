/*
 * Extension that fetches the registered IConfiguration from a service provider; it returns null
 * when none is registered.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;

public static class AppSettingUtil
{
    public static IConfiguration GetConfigurations(this IServiceProvider serviceProvider)
    {
        return serviceProvider.GetService(typeof(IConfiguration)) as IConfiguration;
    }
}
