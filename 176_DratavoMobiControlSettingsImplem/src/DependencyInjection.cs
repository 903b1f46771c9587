using System;
using Dratavo.DependencyInjection.Abstractions;
using Dratavo.MobiControl.Settings.Implementation.Providers;
using Dratavo.MobiControl.Settings.Implementation.Providers.Ado;
using Dratavo.MobiControl.Settings.Implementation.Providers.Ado.DataProviders;

namespace Dratavo.MobiControl.Settings.Implementation
{
    /// <summary>
    /// Registers all the dependency injection needed for this library.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="services">The services.</param>
        /// <exception cref="System.ArgumentNullException">services</exception>
        public static void ConfigureServices(IContainerWrapper services)
        {
            // A null container is rejected up front so nothing is left partly registered.
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Register services
            services.AddTransient<ISettingsService, SettingsService>();
            // The same SettingsService type backs both interfaces, but each registration is
            // transient, so resolving both gives two separate instances; they still share one
            // static cache.
            services.AddTransient<ISettingsManagementService, SettingsService>();

            // Register providers
            services.AddTransient<ISettingsProvider, SettingsProvider>();

            // Register ADO data providers for the ADO based production provider
            services.AddTransient<SettingsDataProvider, SettingsDataProvider>();
        }
    }
}
