using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Account.RestApi.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>The service level agreement of the caller's group, as of a date.</summary>
    public interface IServiceLevelAgreementProvider
    {
        Task<ServiceLevelAgreementConfig> GetConfigAsync(DateTime? queryDate);
        Task<ServiceLevelAgreementConfig> UpdateConfigAsync(ServiceLevelAgreementConfig config);
    }
}
