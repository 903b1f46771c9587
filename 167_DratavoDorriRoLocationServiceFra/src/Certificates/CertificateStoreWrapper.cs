using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Provides a wrapper for working with X.509 certificates stored in a specified certificate store.
/// </summary>
/// <remarks><para>This class opens the specified X.509 certificate store in read-only mode and exposes its
/// certificates through the base wrapper type. Resources associated with the certificate store are released when the
/// instance is disposed.</para>
/// <para>This type is intended for scenarios where certificates need to be inspected or accessed from a
/// predetermined certificate store location and name.</para></remarks>
[ExcludeFromCodeCoverage(Justification = "Wrapper around certificate store.")]
internal class CertificateStoreWrapper : CertificateCollectionWrapper
{
    /// <summary>
    /// Represents the underlying X.509 certificate store instance.
    /// </summary>
    /// <remarks>This field holds a reference to the certificate store associated with the current instance.
    /// It is typically assigned during initialization and is used for performing certificate operations such as
    /// retrieval, validation, or management. The field is read-only and should not be reassigned after
    /// initialization.</remarks>
    private readonly X509Store _store;

    /// <inheritdoc />
    protected override X509Certificate2Collection Certificates => _store.Certificates;

    /// <summary>
    /// Initializes a new instance of the CertificateStoreWrapper class for the specified certificate store location
    /// and store name.
    /// </summary>
    /// <param name="location">The location of the certificate store to open, such as CurrentUser or LocalMachine.</param>
    /// <param name="storeName">The name of the certificate store to open, such as My or Root.</param>
    public CertificateStoreWrapper(StoreLocation location, StoreName storeName)
        : base(true)
    {
        _store = new X509Store(storeName, location);
        // Opened read-only; the store stays open until this wrapper is disposed.
        _store.Open(OpenFlags.ReadOnly);
    }

    /// <summary>
    /// Releases the resources used by the current instance and optionally releases the managed resources as well.
    /// </summary>
    /// <param name="disposing">A value indicating whether to release both managed and unmanaged resources. Pass <see langword="true"/> to
    /// release both; pass <see langword="false"/> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The store is released only when disposing, because it is a managed object.
            _store.Dispose();
        }

        base.Dispose(disposing);
    }
}
