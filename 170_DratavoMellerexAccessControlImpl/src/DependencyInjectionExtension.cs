/*
 * Registers the access control pieces with the service collection. AddAccessControl registers the
 * MediatR handlers in this assembly, a Lazy wrapper for the external service, and
 * AccessControlService. AddChatAccessControlService adds the configuration service, its loader
 * delegate and the concrete external service T.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;

using System;
using System.Threading.Tasks;
using Configurations;
using global::Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;

public static class DependencyInjectionExtension
{
    public static void AddAccessControl(this IServiceCollection services)
    {
        services.AddMediatR(config => { config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly); });
        // GetService returns null when no IExternalAccessControlService is registered. Because the
        // Lazy is a singleton, a transient T is created only once and then reused.
        services.AddSingleton(provider => new Lazy<IExternalAccessControlService>(() => provider.GetService<IExternalAccessControlService>()));
        services.AddSingleton<IAccessControlService, AccessControlService>();
    }

    public static void AddChatAccessControlService<T>(this IServiceCollection services, Func<Task<ChatConfiguration>> loadConfigurationFunc) where T : class, IExternalAccessControlService
    {
        services.AddSingleton<IChatConfigurationService, ChatConfigurationService>();
        // Registers the delegate itself so ChatConfigurationService can receive it through its
        // constructor.
        services.AddSingleton(loadConfigurationFunc);
        services.AddTransient<IExternalAccessControlService, T>();
    }
}
