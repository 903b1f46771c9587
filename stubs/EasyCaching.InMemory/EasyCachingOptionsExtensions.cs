// Stands in for EasyCaching.InMemory's UseInMemory registration (the EasyCaching.InMemory package is not
// served here): adds a named in-memory provider that the EasyCaching.Core factory hands out by name.
using EasyCaching.Core;
using EasyCaching.Core.Configurations;
using EasyCaching.InMemory;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class EasyCachingOptionsExtensions
    {
        public static EasyCachingOptions UseInMemory(this EasyCachingOptions options, string name = "DefaultInMemory")
            => options.UseInMemory(_ => { }, name);

        public static EasyCachingOptions UseInMemory(this EasyCachingOptions options, Action<InMemoryOptions> configure, string name = "DefaultInMemory")
        {
            var inMemoryOptions = new InMemoryOptions();
            configure(inMemoryOptions);
            options.RegisterExtension(new InMemoryOptionsExtension(name, inMemoryOptions));
            return options;
        }

        private sealed class InMemoryOptionsExtension(string name, InMemoryOptions options) : IEasyCachingOptionsExtension
        {
            public void AddServices(IServiceCollection services)
            {
                services.TryAddSingleton<IEasyCachingProviderFactory, DefaultEasyCachingProviderFactory>();
                services.AddSingleton<IEasyCachingProvider>(_ => new DefaultInMemoryCachingProvider(name, options));
            }
        }
    }
}
