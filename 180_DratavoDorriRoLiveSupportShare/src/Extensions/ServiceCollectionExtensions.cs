/*
 * Registers ProfileService<T> as IProfileService<T> with transient lifetime, so every resolution
 * creates a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Services.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddServiceProfile<T>(this IServiceCollection service) where T : BaseProfile
        => service.AddTransient<IProfileService<T>, ProfileService<T>>();
}
