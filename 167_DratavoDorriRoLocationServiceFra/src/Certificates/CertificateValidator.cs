using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Provides extension methods for validating X.509 certificates against a certificate filter.
/// </summary>
public static class CertificateValidator
{
    /// <summary>
    /// Validates the specified X.509 certificate against the certificate filter configuration.
    /// </summary>
    /// <remarks>The method will always return true if the certificate filter is not configured. Logging
    /// provides diagnostic information about the validation process, including cases where the filter is not set or
    /// the certificate does not match the filter criteria.</remarks>
    /// <param name="filter">The certificate filter configuration to use for validation. If null, validation is skipped and the method returns
    /// true.</param>
    /// <param name="certificate">The X.509 certificate to validate. If the certificate is not an X509Certificate2 instance, the method returns
    /// false.</param>
    /// <param name="logger">The logger instance used to record validation diagnostics.</param>
    /// <param name="validOnly">A value indicating whether only valid certificates (not expired or revoked) should be considered during validation.
    /// The default is true.</param>
    /// <returns>true if the certificate filter is not configured or the certificate matches the filter; otherwise, false.</returns>
    public static bool Validate(this CertificateFilter filter, X509Certificate certificate,
        ILogger logger,
        bool validOnly = true)
    {
        if (filter == null)
        {
            logger.LogDebug("Certificate filter is not configured.");
            return true;
        }

        if (certificate is not X509Certificate2 cert)
        {
            logger.LogWarning("Certificate was not provided as expected.");
            return false;
        }

        // With validOnly set, an invalid or expired certificate yields no match even when its
        // subject or thumbprint fits.
        var store = new CertificateCollectionWrapper(validOnly, cert);
        // The private key is never required here, since a certificate being validated typically
        // comes without one.
        var result = filter.Apply(store, false);
        if (result is null)
        {
            logger.LogWarning("Certificate {Thumbprint} didn't satisfy {@certificateFilter}.", cert.Thumbprint,
                filter);
        }

        return result is not null;
    }
}
