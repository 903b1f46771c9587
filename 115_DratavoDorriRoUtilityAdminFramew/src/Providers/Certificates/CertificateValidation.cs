using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;

/// <summary>
/// Shared certificate rules: a usable server certificate has a private key and is within its
/// validity period; one expiring within 30 days gives a warning.
/// </summary>
public static class CertificateValidation
{
    private static readonly TimeSpan ExpiryWarning = TimeSpan.FromDays(30);

    public static IReadOnlyCollection<Exception> Validate(X509Certificate2 certificate)
    {
        var errors = new List<Exception>();
        if (certificate == null)
        {
            errors.Add(new InvalidOperationException("No certificate."));
            return errors;
        }

        var now = DateTime.Now;
        if (!certificate.HasPrivateKey)
        {
            errors.Add(new InvalidOperationException("The certificate has no private key."));
        }

        if (certificate.NotBefore > now)
        {
            errors.Add(new InvalidOperationException($"The certificate is not valid before {certificate.NotBefore}."));
        }

        if (certificate.NotAfter < now)
        {
            errors.Add(new InvalidOperationException($"The certificate expired on {certificate.NotAfter}."));
        }
        else if (certificate.NotAfter - now < ExpiryWarning)
        {
            errors.Add(new WarningException($"The certificate expires on {certificate.NotAfter}."));
        }

        return errors;
    }

    public static string Format(IEnumerable<Exception> errors)
    {
        return string.Join(Environment.NewLine, errors.Select(e => e.Message));
    }

    /// <summary>
    /// A new server certificate for the host names, signed by the root certificate when it holds
    /// a private key, otherwise self-signed.
    /// </summary>
    public static X509Certificate2 Create(string subjectName, IEnumerable<string> hostNames, X509Certificate2 root, bool serverAuthentication)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + subjectName, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        foreach (var host in hostNames.Where(h => !string.IsNullOrEmpty(h)))
        {
            san.AddDnsName(host);
        }

        request.CertificateExtensions.Add(san.Build());
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection
        {
            new Oid(serverAuthentication ? "1.3.6.1.5.5.7.3.1" : "1.3.6.1.5.5.7.3.2")
        }, false));

        var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
        var notAfter = notBefore.AddYears(2);
        X509Certificate2 certificate;
        if (root != null && root.HasPrivateKey)
        {
            if (notAfter > root.NotAfter)
            {
                notAfter = root.NotAfter;
            }

            var serial = RandomNumberGenerator.GetBytes(16);
            using var signed = request.Create(root, notBefore, notAfter, serial);
            certificate = signed.CopyWithPrivateKey(key);
        }
        else
        {
            certificate = request.CreateSelfSigned(notBefore, notAfter);
        }

        // Re-import so the private key is persisted when the certificate is added to a store.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null,
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
    }
}
