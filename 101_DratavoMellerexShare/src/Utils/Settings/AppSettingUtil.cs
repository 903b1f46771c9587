/*
 * Fetches the registered IConfiguration from a service provider, giving null when none is
 * registered.
 */
using Microsoft.Extensions.Configuration;

namespace Dratavo.Mellerex.Share.Utils.Settings;

public static class AppSettingUtil
{
  public static IConfiguration GetConfigurations(this IServiceProvider serviceProvider) {
    return serviceProvider.GetService(typeof(IConfiguration)) as IConfiguration;
  }
}
