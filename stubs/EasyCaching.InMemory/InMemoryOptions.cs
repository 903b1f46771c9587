// Stands in for EasyCaching.InMemory's InMemoryOptions / InMemoryCachingOptions (the EasyCaching.InMemory
// package is not served here); only the settings the location service sets.
using EasyCaching.Core.Configurations;

namespace EasyCaching.InMemory
{
    public class InMemoryOptions : BaseProviderOptions
    {
        public InMemoryCachingOptions DBConfig { get; set; } = new InMemoryCachingOptions();
    }

    public class InMemoryCachingOptions
    {
        /// <summary>
        /// Most entries the cache holds; a new key is not stored once it is full. Null is no limit.
        /// </summary>
        public int? SizeLimit { get; set; }

        // Values are kept by reference; the stand-in never clones, whatever these say.
        public bool EnableReadDeepClone { get; set; }

        public bool EnableWriteDeepClone { get; set; }
    }
}
