using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Extensions;

/// <summary>
///     Dependency injection extensions for configuration services.
/// </summary>
public static class DependencyInjectionExtension
{
    /// <summary>
    ///     Registers configuration services.
    /// </summary>
    /// <param name="services">Service collection.</param>
    public static void AddConfiguration(this IServiceCollection services)
    {
        services.AddSingleton<IConfigurationService, ConfigurationService>();
    }
}
