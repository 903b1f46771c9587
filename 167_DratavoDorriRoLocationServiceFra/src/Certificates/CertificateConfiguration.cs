using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Defines the configuration settings for a certificate, including store location, store name, subject name, and
/// thumbprint values.
/// </summary>
/// <remarks>Use this configuration to specify how to locate and select a certificate by subject or thumbprint
/// within a certificate store. All properties are optional and can be combined to match certificates based on various
/// criteria. This record is typically used to configure certificate retrieval for authentication or secure
/// communications scenarios.</remarks>
public record CertificateConfiguration : CertificateFilter
{
    /// <summary>
    /// Gets the name of the certificate store location, such as CurrentUser or LocalMachine.
    /// </summary>
    public string? StoreLocation { get; init; }

    /// <summary>
    /// Gets the name of the certificate store, such as My or Root. If null, the personal store is used.
    /// </summary>
    public string? StoreName { get; init; }

    /// <summary>
    /// Loads an X.509 certificate from the specified certificate store location and store name using the configured
    /// criteria.
    /// </summary>
    /// <remarks>If the requirePrivateKey parameter is set, only certificates with a private key are matched.
    /// The method parses the store location and store name from their string representations.
    /// If the private key is required but not found, the method returns null.</remarks>
    /// <param name="requirePrivateKey">A value indicating whether the X.509 certificate must have a private key. Set to <see langword="false"/>
    /// to allow certificates without private keys.</param>
    /// <returns>An X509Certificate2 instance representing the loaded certificate if a match is found; otherwise, null.</returns>
    public X509Certificate2? Load(bool requirePrivateKey = true)
    {
        // With all four settings empty, nothing is configured and no store is opened.
        if (string.IsNullOrEmpty(StoreLocation) && string.IsNullOrEmpty(StoreName) && string.IsNullOrEmpty(SubjectName)
            && string.IsNullOrEmpty(Thumbprint))
        {
            return null;
        }

        // A null or empty StoreLocation falls back to CurrentUser, the default of X509Store.
        var storeLocation = string.IsNullOrEmpty(StoreLocation)
            ? System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser
            : Enum.Parse<StoreLocation>(StoreLocation, true);
        // StoreName is parsed case-sensitively, unlike StoreLocation.
        var storeName = StoreName is not null
            ? Enum.Parse<StoreName>(StoreName)
            : System.Security.Cryptography.X509Certificates.StoreName.My;
        // Disposing the store does not dispose the certificate returned from it, so the caller
        // owns that certificate.
        using var store = OpenStore(storeLocation, storeName);
        return Apply(store, requirePrivateKey);
    }

    /// <summary>
    /// Opens the specified X.509 certificate store for the given store location and store name.
    /// </summary>
    /// <param name="location">The store location to open, such as LocalMachine or CurrentUser.</param>
    /// <param name="storeName">The name of the certificate store to open, such as Personal or TrustedPeople.</param>
    /// <returns>An <see cref="ICertificateStore"/> instance that wraps the opened certificate store.</returns>
    protected virtual ICertificateStore OpenStore(StoreLocation location, StoreName storeName)
    {
        return new CertificateStoreWrapper(location, storeName);
    }
}
