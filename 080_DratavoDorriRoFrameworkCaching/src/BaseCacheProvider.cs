/*
 * Gives derived caches a service client factory and a token generator for use while populating.
 * Both are required, and the refresh timeout goes on to the base class check.
 */
namespace Dratavo.DorriRo.Framework.Caching
{
    using System;
    using System.Security;
    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Security;
    using Dratavo.DorriRo.Framework.Security.Clients;

    public abstract class BaseCacheProvider<TKey, TValue>
        : AbstractCacheProvider<TKey, TValue>
    {
        protected IServiceClientFactory ServiceClientFactory
        {
            get;
        }

        protected ITokenGenerator TokenGenerator
        {
            get;
        }

        protected BaseCacheProvider(IServiceClientFactory serviceClientFactory, ITokenGenerator tokenGenerator, TimeSpan cacheRefreshTimeout)
            : base(cacheRefreshTimeout)
        {
            // Null arguments throw here, so derived code can use both properties without checking
            // them.
            ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
        }
    }
}
