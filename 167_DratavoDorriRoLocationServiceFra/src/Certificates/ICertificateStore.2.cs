using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

/// <summary>
/// Define the supported certificate stores.
/// </summary>
public interface ICertificateStore : IDisposable
{
    /// <summary>
    /// Find the certificate(s) stored in the current store.
    /// </summary>
    /// <param name="findType">The searching type.</param>
    /// <param name="findValue">The searching value.</param>
    /// <returns>The found certificates.</returns>
    X509Certificate2Collection Find(X509FindType findType, string findValue);
}
