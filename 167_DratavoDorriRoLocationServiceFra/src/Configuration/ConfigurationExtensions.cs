using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

/// <summary>
/// Defines a named options binder that safely binds configuration values to options of a specified type, handling
/// errors and application lifetime according to the configured behavior.
/// </summary>
/// <remarks>SafeNamedOptionsBinder binds configuration to options and ensures that any exceptions during the
/// binding process are logged. If a binding error occurs, the application is stopped gracefully to prevent continued
/// operation with invalid configuration. This class is suitable for scenarios where configuration correctness is
/// critical and silent misconfiguration is undesirable.</remarks>
/// <typeparam name="TOptions">The type of options to bind. Must be a reference type.</typeparam>
public class SafeNamedOptionsBinder<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TOptions> :
    ConfigureNamedOptions<TOptions>
    where TOptions : class
{
    /// <summary>
    /// Initializes a new instance of the SafeNamedOptionsBinder class.
    /// </summary>
    /// <param name="config">The application configuration source used to bind configuration values to the options.</param>
    /// <param name="applicationLifetime">The application lifetime service used to stop the application if an unrecoverable error occurs during options
    /// binding.</param>
    /// <param name="logger">The logger used to record binding errors.</param>
    [RequiresDynamicCode("Binding strongly typed objects to configuration values may require generating dynamic code at runtime.")]
    [RequiresUnreferencedCode("TOptions's dependent types may have their members trimmed. Ensure all required members are preserved.")]
    public SafeNamedOptionsBinder(IConfiguration config, IHostApplicationLifetime applicationLifetime,
        ILogger<SafeNamedOptionsBinder<TOptions>> logger)
        : base("",
            options =>
            {
                try
                {
                    // Binds from the root configuration given, not from a named section, and the
                    // empty name registers this for the default options instance.
                    config.Bind(options);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "An error occurred while binding configuration to {OptionsType}.",
                        typeof(TOptions).Name);
                    // Stop the application if that error was caused by incorrect config
                    applicationLifetime.StopApplication();
                    throw;
                }
            })
    {
        // Runs after the base constructor has captured config in the lambda, but before the lambda
        // can first run.
        ArgumentNullException.ThrowIfNull(config);
    }
}

/// <summary>
/// Provides extension methods for registering configuration-based services with the dependency injection container.
/// </summary>
/// <remarks>These extension methods simplify the process of binding configuration sections to strongly typed
/// options objects and registering related services, such as safe named option binders that handle configuration change
/// notifications. They are typically used during application startup to ensure that all required services and
/// configuration objects are properly registered and available for injection. All parameters must be non-null; passing
/// null will result in an exception.</remarks>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers a safe named options binder for the specified options type in the service collection.
    /// </summary>
    /// <remarks>Use this method to enable named options with safe binding that logs binding errors and stops
    /// the application on them. This method is typically used during application startup to bind configuration sections to
    /// strongly-typed options classes.</remarks>
    /// <typeparam name="TOptions">The type of the options to bind. Must be a reference type.</typeparam>
    /// <param name="services">The IServiceCollection to which the options binder will be added.</param>
    /// <param name="configuration">The IConfiguration instance containing the configuration values to bind to the options type.</param>
    /// <returns>The same IServiceCollection instance, allowing for method chaining.</returns>
    public static IServiceCollection AddSafeNamedOptionsBinder<TOptions>(
        this IServiceCollection services, IConfiguration configuration)
        where TOptions : class
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(services);

        // Change notifications from the configuration trigger a fresh bind, which can stop the
        // application on a later reload as well.
        services.AddOptions();
        services.AddSingleton<IOptionsChangeTokenSource<TOptions>>(new
            ConfigurationChangeTokenSource<TOptions>(Microsoft.Extensions.Options.Options.DefaultName, configuration));
        
        return services.AddSingleton<IConfigureOptions<TOptions>>(provider =>
            new SafeNamedOptionsBinder<TOptions>(configuration,
                provider.GetRequiredService<IHostApplicationLifetime>(),
                provider.GetRequiredService<ILogger<SafeNamedOptionsBinder<TOptions>>>()));
    }
}
