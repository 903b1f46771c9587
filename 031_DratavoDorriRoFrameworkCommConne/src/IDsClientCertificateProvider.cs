/*
 * Obtains, renews and checks the client certificate that talks to MobiControl. It can also check
 * the MobiControl version and push file transfer credentials.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public interface IDsClientCertificateProvider
    {
        Task<DsClientCertificateDetailsData> UpdateCertificate(bool autoUpdate = false,
                                                               CancellationToken cancellationToken = default);

        Task<X509Certificate2> GetCertificate(CancellationToken cancellationToken = default);

        /// <summary>
        /// Both overloads test a certificate and return a sequence of strings, one for the record
        /// and one for a loaded X509 certificate.
        /// </summary>
        Task<IEnumerable<string>> TestCertificate(DsClientCertificateDetailsData certificateData);

        Task<IEnumerable<string>> TestCertificate(X509Certificate2 certificate);

        /// <summary>
        /// With isManualTest set (the default), the result is reported through the return value.
        /// </summary>
        bool CheckMobiControlVersion(bool isManualTest = true);

        Task UpdateFileTransferParameters(string rootPath, string userName, string password);
    }
}
