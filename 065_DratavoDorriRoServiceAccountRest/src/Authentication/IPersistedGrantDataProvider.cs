using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>The token server's stored grants (refresh tokens, codes).</summary>
    public interface IPersistedGrantDataProvider
    {
        Task DeleteByExpiryAsync(DateTime expiredBefore, CancellationToken cancellationToken);
    }
}
