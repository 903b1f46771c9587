/*
 * Extends the cache contract for configuration objects with an indexer, plus Add and Remove
 * overloads whose flag chooses whether the change is published to other services.
 */
namespace Dratavo.DorriRo.Framework.Caching
{
    public interface IConfigurationCacheProvider : ICacheProvider<ConfigurationKey, object>
    {
        object this[
            ConfigurationKey index
        ] { get; }
        void Add(
            ConfigurationKey key,
            object configuration,
            bool sendUpdates
        );
        bool Remove(
            ConfigurationKey key,
            bool sendUpdates
        );
    }
}
