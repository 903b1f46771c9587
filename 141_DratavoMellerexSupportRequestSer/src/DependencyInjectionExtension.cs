/*
 * Registers the support-request services with the dependency injection container. It adds MediatR
 * handlers found in this assembly, and the queue, request, auto-assignment and subscription
 * services as singletons shared by every consumer. The two data providers are transients built
 * from the given connection string, and the three hosted background services start and stop with
 * the host.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.SupportRequestService.Host.Common.BackgroundServices;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.Mellerex.SupportRequestService.Implementation.Services;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common
{
    [ExcludeFromCodeCoverage]
    public static class DependencyInjectionExtension
    {
        public static void AddSupportRequestDependency(this IServiceCollection services, string dbConnectionString)
        {
            // Scanning this assembly is what makes handlers such as the event listeners reachable
            // through MediatR.
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
            services.AddSingleton<ISupportQueueService, SupportQueueService>();
            services.AddSingleton<ISupportRequestService, Implementation.Services.SupportRequestService>();
            services.AddSingleton<ISupportRequestAutoAssignmentService, SupportRequestAutoAssignmentService>();
            services.AddSingleton<ISupportRequestSubscriptionService, SupportRequestSubscriptionService>();
            // A factory lambda is needed because the constructor takes the connection string,
            // which the container cannot supply on its own. Each resolution creates a new provider
            // instance.
            services.AddTransient<ISupportQueueDataProvider>(sp => new SupportQueueDataProvider(dbConnectionString));
            services.AddTransient<ISupportRequestDataProvider>(sp => new SupportRequestDataProvider(dbConnectionString));
            
            services.AddHostedService<SupportRequestMessagesBackgroundService>()
                    .AddHostedService<SupportRequestTimeoutService>()
                    .AddHostedService<AutoAssignmentBackgroundService>();
        }

        public static void ConfigureSupportRequestService(this IServiceProvider serviceProvider)
        {
            
        }
    }
}
