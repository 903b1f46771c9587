/*
 * Registers the participant service's dependencies in an ASP.NET Core container: MediatR, options,
 * HTTP clients, the participant data provider, the participant services and a hosted message
 * handler. AddAuthDependency is the entry point, and it calls the private
 * AddAuthPersistenceDependencies to bind the connection string to the data provider. The enableMVC
 * flag controls both the forwarded-header settings and the MVC and controller registration, while
 * the model-state filter setting applies in either case.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Implementation.Services;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using IDeviceService = Dratavo.Mellerex.RoomService.Client.IDeviceService;

namespace Dratavo.Mellerex.ParticipantService.Implementation
{
    /// <summary>
    /// Extension Methods for Mellerex Participant Service
    /// </summary>
    public static class DependencyInjectionExtension
    {
        /// <summary>
        /// Add Authentication Dependency to ASP.NET Core
        /// </summary>
        /// <param name="services">Mellerex Service Interface Provider</param>
        /// <param name="dbConnectionString">Database Connection String</param>
        /// <param name="enableMVC">Enable MVC</param>
        public static void AddAuthDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            // Scans this class's assembly, so the MediatR request and notification handlers
            // defined in it are registered without listing them one by one.
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
            services.AddOptions();
            services.AddHttpClient();
            // The named client only sets its primary handler's ClientCertificateOptions to Manual,
            // and consumers must request it by this exact name.
            services.AddHttpClient("HttpClientNoSslValidation").ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            });

            services.AddAuthPersistenceDependencies(dbConnectionString);
            // MellerexParticipantService is bound to two interfaces as transient, so each
            // resolution creates a separate instance with no state shared between them.
            services.AddTransient<IParticipantAnonymizationService, MellerexParticipantService>();
            services.AddTransient<IExternalParticipantSearchService, DefaultExternalParticipantSearchService>();
            services.AddTransient<IParticipantService, MellerexParticipantService>();
            // Resolution of IParticipantPreferenceService is deferred until Value is first read,
            // and it comes from the same provider.
            services.AddTransient(provider => new Lazy<IParticipantPreferenceService>(provider.GetService<IParticipantPreferenceService>));
            services.AddHostedService<UserManagementMessageHandler>();

            if (enableMVC)
            {
                services.Configure<ForwardedHeadersOptions>(options =>
                {
                    options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto;
                    // Clearing both lists makes the middleware accept forwarded headers from any
                    // sender instead of only loopback.
                    options.KnownNetworks.Clear();
                    options.KnownProxies.Clear();
                });
            }

            // Invalid model state no longer produces an automatic 400 response, so actions must
            // check ModelState themselves.
            services.Configure<ApiBehaviorOptions>(options => options.SuppressModelStateInvalidFilter = true);

            if (enableMVC)
            {
                // AddApplicationPart lets controllers in this assembly be discovered, and
                // AddControllersAsServices creates them through the container.
                services.AddMvc().AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly).AddControllersAsServices();
                services.AddControllers();
            }
        }

        private static void AddAuthPersistenceDependencies(this IServiceCollection services, string dbConnectionString)
        {
            // A single instance captures the connection string and serves every resolution for the
            // container's lifetime.
            services.AddSingleton<IParticipantDataProvider>(sp => new ParticipantDataProvider(dbConnectionString));
        }
    }
}
