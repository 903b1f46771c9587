using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders
{
    /// <summary>
    ///     Represents a configured external data provider used to authenticate and retrieve location or IoT-related data.
    /// </summary>
    public record DataProvider : BaseModel, INamedModel
    {
        /// <summary>
        ///     Gets the display name of the data provider.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        ///     Gets the description of the data provider.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        ///     Gets the type of the data provider.
        /// </summary>
        public DataProviderType DataProviderType { get; init; }

        /// <summary>
        ///     Gets the base URL of the data provider API.
        /// </summary>
        public string? Url { get; init; }

        /// <summary>
        ///     Gets the provider credentials keyed by <see cref="CredentialType" />.
        /// </summary>
        public Dictionary<CredentialType, DataProviderCredential> Credentials { get; init; }

        /// <summary>
        ///     Gets a value indicating whether the provider integration is enabled, which is the case when a URL is set.
        /// </summary>
        public bool Enabled => !string.IsNullOrWhiteSpace(Url);

        /// <summary>
        ///     Creates a new <see cref="DataProvider" />.
        /// </summary>
        /// <param name="name">The display name of the data provider.</param>
        /// <param name="description">The description of the data provider.</param>
        /// <param name="dataProviderType">The type of the data provider.</param>
        /// <param name="url">The base URL of the data provider API.</param>
        /// <param name="credentials">The provider credentials keyed by <see cref="CredentialType" />.</param>
        public DataProvider(
            string name,
            string? description,
            DataProviderType dataProviderType,
            string? url,
            Dictionary<CredentialType, DataProviderCredential> credentials)
        {
            // The credentials dictionary is stored as passed, so later changes by the caller are
            // visible here.
            Name = name;
            Description = description;
            DataProviderType = dataProviderType;
            Url = url;
            Credentials = credentials;
        }
    }
}
