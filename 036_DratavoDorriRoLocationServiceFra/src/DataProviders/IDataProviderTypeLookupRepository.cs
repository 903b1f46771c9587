namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders
{
    public interface IDataProviderTypeLookupRepository
    {
        /// <summary>
        /// Upserts the configured public base URL for a specific data provider type.
        /// This is a system-level singleton configuration — not tenant-scoped.
        /// </summary>
        Task UpdatePublicUrl(DataProviderType type, string publicUrl, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the configured public base URL for the given type, or null if not set in DB.
        /// </summary>
        Task<string?> GetPublicUrl(DataProviderType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns all available data provider types keyed by enum value,
        /// with their configured public URLs (may be null if not yet set).
        /// </summary>
        Task<Dictionary<DataProviderType, string?>> GetAllPublicUrls(CancellationToken cancellationToken = default);
    }
}
