/*
 * Abstracts certificate lookup as a disposable store returning the certificates that match a find
 * type and value.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// A wrapper around System.Security.Cryptography.X509Certificates.X509Store
/// </summary>
public interface ICertificateStore : IDisposable
{
    X509Certificate2Collection Find(X509FindType findType, string findValue);
}
