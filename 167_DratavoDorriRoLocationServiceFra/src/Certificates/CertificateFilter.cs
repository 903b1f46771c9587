using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Represents a filter for selecting X.509 certificates based on either the subject name or thumbprint.
/// </summary>
public record CertificateFilter
{
    /// <summary>
    /// Gets the subject name to match against the certificate's subject. If null, the filter is not applied to the
    /// subject name.
    /// </summary>
    public string? SubjectName { get; init; }

    /// <summary>
    /// Gets the thumbprint to match against the certificate's thumbprint. If null, the filter is not applied to the
    /// thumbprint.
    /// </summary>
    public string? Thumbprint { get; init; }

    /// <summary>
    /// Applies the configuration to the specified X.509 certificate store and returns the certificate that matches the
    /// selection criteria.
    /// </summary>
    /// <remarks>If both SubjectName and Thumbprint are specified, the Thumbprint takes precedence. If
    /// SubjectName is specified without Thumbprint, the matching certificate with the latest expiration date is returned. The
    /// method does not modify the store.</remarks>
    /// <param name="store">The X.509 certificate store within which to search for certificates. Must not be null.</param>
    /// <param name="requirePrivateKey">A value indicating whether to match only certificates that have an associated private key.</param>
    /// <returns>An X509Certificate2 instance representing the certificate that matches the configured criteria; or null if no
    /// matching certificate is found.</returns>
    public X509Certificate2? Apply(ICertificateStore store, bool requirePrivateKey = true)
    {
        // A thumbprint, even an empty one, takes precedence and SubjectName is then ignored.
        if (Thumbprint is not null)
        {
            return store.Find(X509FindType.FindByThumbprint, Thumbprint)
                .FirstOrDefault(c => !requirePrivateKey || c.HasPrivateKey);
        }

        if (SubjectName is not null)
        {
            // The subject search uses CN= prefixed to the name, so a full distinguished name
            // placed in SubjectName will not match.
            var collection = store.Find(X509FindType.FindBySubjectDistinguishedName, $"CN={SubjectName}")
                .Where(c => !requirePrivateKey || c.HasPrivateKey);
            // DefaultIfEmpty keeps Aggregate from throwing on no matches and yields null. On equal
            // NotAfter the earlier match is kept.
            return collection.DefaultIfEmpty().Aggregate((best, item) =>
                best is not null && item?.NotAfter <= best.NotAfter ? best : item);
        }

        return null;
    }
}
