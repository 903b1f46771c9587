/*
 * Registers the generic profile service for one profile type T.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Services.Profiles;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static void AddServiceProfile<T>(this IServiceCollection service)
            where T : BaseProfile
        {
            // Transient, so each resolution of IProfileService<T> creates a new ProfileService<T>.
            service.AddTransient<IProfileService<T>, ProfileService<T>>();
        }
    }
}
