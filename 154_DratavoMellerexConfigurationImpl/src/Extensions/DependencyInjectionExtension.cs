using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.Configuration.Implementation.Services;
using Dratavo.Mellerex.Configuration.Interfaces;

namespace Dratavo.Mellerex.Configuration.Implementation.Extensions;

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
