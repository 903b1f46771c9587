/*
 * Persists the client certificate record: write or replace it, change only its auto-update flag,
 * and read it back, each with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public interface IDsClientCertificateDataProvider
    {
        Task AddOrUpdateMobiControlClientCertificate(DsClientCertificateDetailsData certificate,
                                                     CancellationToken cancellationToken = default);

        Task UpdateMobiControlClientCertificateAutoUpdate(bool autoUpdate,
                                                          CancellationToken cancellationToken = default);

        Task<DsClientCertificateDetailsData> GetMobiControlClientCertificate(CancellationToken cancellationToken = default);
    }
}
