using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.Reporter;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>The cached reporter settings of each group, by group id.</summary>
    public interface IReporterGroupConfigCacheProvider
    {
        IDictionary<int, ReporterGroupConfig> GetItems();
    }
}
