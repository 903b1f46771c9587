/*
 * Sets up the participant service's dependencies in one call: MediatR handlers from this assembly,
 * options, an HTTP client factory, the database-backed participant data provider and the
 * participant service implementations. When enableMVC is true it also sets up forwarded-header
 * handling and adds this assembly's controllers. Call it once at startup, before the service
 * provider is built.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
// ReSharper disable once CheckNamespace
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation
{
    public static class DependencyInjectionExtension
    {
        public static void AddAuthDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            services.AddMediatR(config => { config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly); });
            services.AddOptions();
            services.AddHttpClient();
            AddDataAccessDependencies(services, dbConnectionString);
            
            // MellerexParticipantService is registered separately for two interfaces as transient,
            // so each resolution of either interface gets its own new instance.
            services.AddTransient<IParticipantAnonymizationService, MellerexParticipantService>();
            services.AddTransient<IExternalParticipantSearchService, DefaultExternalParticipantSearchService>();
            services.AddTransient<IParticipantService, MellerexParticipantService>();
            // The preference service is resolved only when Value is first read, and GetService
            // yields null if no IParticipantPreferenceService is registered.
            services.AddTransient<Lazy<IParticipantPreferenceService>>(provider => new Lazy<IParticipantPreferenceService>(() => provider.GetService<IParticipantPreferenceService>()));
            services.AddHostedService<UserManagementMessageHandler>();

            if (enableMVC)
            {
                services.Configure<ForwardedHeadersOptions>(options =>
                {
                    options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto;
                    // Emptying both lists means forwarded headers are not limited to the default
                    // loopback proxy entries.
                    options.KnownNetworks.Clear();
                    options.KnownProxies.Clear();
                });
            }
            
            services.Configure<ApiBehaviorOptions>(options =>
            {
                // Invalid models still reach the action methods, so controllers must check
                // ModelState themselves.
                options.SuppressModelStateInvalidFilter = true; // Disable automatic model validation
            });

            if (enableMVC)
            {
                // AddApplicationPart lets MVC find the controllers in this assembly, and
                // AddControllersAsServices builds them through the container.
                services.AddMvc().AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly)
                    .AddControllersAsServices();
                services.AddControllers();
            }
        }

        private static void AddDataAccessDependencies(IServiceCollection services, string dbConnectionString)
        {
            // The provider is a singleton that holds onto the connection string for the life of
            // the container.
            services.AddSingleton<IParticipantDataProvider>(sp => new ParticipantDataProvider(dbConnectionString));
        }
    }
}
