using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Provides a wrapper for a collection of X.509 certificates with optional filtering based on certificate validity.
/// </summary>
/// <remarks>Use CertificateCollectionWrapper to manage and search within a set of X.509 certificates,
/// optionally restricting results to only valid certificates. This class implements IDisposable and should be disposed
/// when no longer needed to release any associated resources. Thread safety depends on the underlying certificate
/// collection implementation; external synchronization may be required for concurrent access.</remarks>
public class CertificateCollectionWrapper : ICertificateStore
{
    /// <summary>
    /// When set to <c>true</c>, only certificates with a currently valid state will
    /// be returned by searches. When <c>false</c>, certificates regardless of
    /// validity will be returned.
    /// </summary>
    private readonly bool _validOnly;

    /// <summary>
    /// Gets the collection of X.509 certificates managed by this instance.
    /// </summary>
    protected virtual X509Certificate2Collection Certificates { get; }

    /// <summary>
    /// Initializes a new instance of the CertificateCollectionWrapper class, optionally including only valid X.509
    /// certificates.
    /// </summary>
    /// <param name="validOnly">A value indicating whether only valid X.509 certificates should be included in the collection.</param>
    public CertificateCollectionWrapper(bool validOnly = true)
        : this(validOnly, [])
    {
    }

    /// <summary>
    /// Initializes a new instance of the CertificateCollectionWrapper class using the specified certificates and
    /// validation options.
    /// </summary>
    /// <param name="validOnly">A value indicating whether to include only certificates that are currently valid. If <see langword="true"/>,
    /// certificates outside their validity period are excluded.</param>
    /// <param name="certificates">An array of X509Certificate2 objects to include in the collection. Cannot be null.</param>
    public CertificateCollectionWrapper(bool validOnly = true, params X509Certificate2[] certificates)
    {
        _validOnly = validOnly;
        // The collection is copied from the array, so later changes to the caller's array are not
        // seen.
        Certificates = [.. certificates];
    }

    /// <inheritdoc />
    public X509Certificate2Collection Find(X509FindType findType, string findValue)
        => Certificates.Find(findType, findValue, _validOnly);

    /// <summary>
    /// Releases the resources used by the current instance.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the resources used by the current instance and optionally releases the managed resources as well.
    /// </summary>
    /// <param name="disposing">A value indicating whether to release both managed and unmanaged resources. Pass <see langword="true"/> to
    /// release both; pass <see langword="false"/> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
    }
}
