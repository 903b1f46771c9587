using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

/// <summary>Certificates of the local machine's personal store.</summary>
public static class CertificateHelper
{
    public static X509Certificate2 FindBySubjectName(string subjectName, StoreName storeName, StoreLocation storeLocation, bool validOnly)
    {
        if (string.IsNullOrEmpty(subjectName))
        {
            return null;
        }

        using var store = new X509Store(storeName, storeLocation);
        store.Open(OpenFlags.ReadOnly);
        return store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, validOnly).OfType<X509Certificate2>().FirstOrDefault();
    }

    public static X509Certificate2 GetCertificateByThumbprint(string thumbprint)
    {
        if (string.IsNullOrEmpty(thumbprint))
        {
            return null;
        }

        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
    }

    public static void InstallCertificate(X509Certificate2 certificate)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
    }

    public static string GetCertificateName(X509Certificate2 certificate)
    {
        return certificate?.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
    }
}
