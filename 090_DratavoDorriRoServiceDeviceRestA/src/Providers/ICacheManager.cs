namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    using Dratavo.DorriRo.Framework.Caching.CacheStorage;

    /// <summary>
    /// The cache manager.
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Reset all cache in this manager.
        /// </summary>
        void Reset();

        /// <summary>
        /// Add cache storage to manager.
        /// </summary>
        /// <param name="cacheStorage"> The cache storage to add to manager.</param>
        void Add(ICacheStorage cacheStorage);
    }
}
