/*
 * Registers the support-request service in a dependency-injection container. It adds MediatR
 * handlers from this class's assembly, four services as singletons, two database data providers
 * built from the given connection string, and three hosted background services.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common
{
    [ExcludeFromCodeCoverage]
    public static class DependencyInjectionExtension
    {
        public static void AddSupportRequestDependency(this IServiceCollection services, string dbConnectionString)
        {
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));

            // As singletons, the MediatR listeners and the background services get the same
            // service instances, so events recorded by a handler are seen by the
            // AutoAssignmentBackgroundService loop.
            services.AddSingleton<ISupportQueueService, SupportQueueService>();
            services.AddSingleton<ISupportRequestService, Implementation.Services.SupportRequestService>();
            services.AddSingleton<ISupportRequestAutoAssignmentService, SupportRequestAutoAssignmentService>();
            services.AddSingleton<ISupportRequestSubscriptionService, SupportRequestSubscriptionService>();

            // These transient factories build a new provider on each resolution, each one with the
            // same connection string.
            services.AddTransient<ISupportQueueDataProvider>(_ => new SupportQueueDataProvider(dbConnectionString));
            services.AddTransient<ISupportRequestDataProvider>(_ => new SupportRequestDataProvider(dbConnectionString));

            services.AddHostedService<SupportRequestMessagesBackgroundService>();
            services.AddHostedService<SupportRequestTimeoutService>();
            services.AddHostedService<AutoAssignmentBackgroundService>();
        }

        public static void ConfigureSupportRequestService(this IServiceProvider serviceProvider)
        {
        }
    }
}
