/*
 * Extension methods on IConfiguration that read a value with a fallback, or load an X509
 * certificate from a file path or, by thumbprint, from the My store.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;

namespace Ida.Server.Utils;

internal static class ConfigurationExtension
{
    public static T GetAndValidateValue<T>(this IConfiguration configuration, string key, T defaultValue, Func<T, bool> validator = null)
    {
        var value = configuration.GetValue<T>(key);
        // A value equal to default(T) counts as absent, so a configured 0, false or null also
        // yields defaultValue. A validator returning false does the same; a null validator skips
        // the check.
        if (EqualityComparer<T>.Default.Equals(value, default(T)) || validator?.Invoke(value) is false)
        {
            return defaultValue;
        }
        return value;
    }

    public static X509Certificate2 GetCertificateFromFile(this IConfiguration configuration, string key, string defaultFileName = null, string password = null)
    {
        // The path is the key's value, or defaultFileName when the key is absent; a null or empty
        // path gives no certificate.
        var file = configuration.GetValue(key, defaultFileName);
        return string.IsNullOrEmpty(file) ? null : new X509Certificate2(file, password);
    }
    
    public static X509Certificate2 GetCertificateFromStore(this IConfiguration configuration, string key, StoreLocation location = StoreLocation.LocalMachine, bool validOnly = false)
    {
        var certificateId = configuration.GetValue<string>(key);
        X509Certificate2 result = null;
        if (!string.IsNullOrWhiteSpace(certificateId))
        {
            using (var localStore = new X509Store(StoreName.My, location))
            {
                localStore.Open(OpenFlags.ReadOnly);
                var cert = localStore.Certificates.Find(X509FindType.FindByThumbprint, certificateId, validOnly);
                if (cert.Count == 0)
                {
                    // A set thumbprint with no match throws, while a blank key returns null. When
                    // there are several matches, the first is used.
                    throw new FileNotFoundException("Cannot find the certificate id: " + certificateId);
                }
                result = cert[0];
            }
        }

        return result;
    }
}
