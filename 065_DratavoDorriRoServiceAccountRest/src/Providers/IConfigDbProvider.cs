using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// Reads and writes the account service's settings, user settings, tags and API clients in the
    /// system database. Values are JSON.
    /// </summary>
    public interface IConfigDbProvider
    {
        string GetAccountServiceConfig(Guid userId);
        string GetUserConfig(Guid userId, string key);
        void SetUserConfig(Guid userId, string key, object value);
        string GetMcIntegrationConfig(Guid userId);
        string UpdateMcIntegrationConfig(Guid userId, string config);
        Task<string> GetApiClients(Guid userId);
        ApiClientModel AddApiClient(ApiClientModel apiClient, Guid userId);
        void DeleteApiClient(Guid userId, string clientId);
        string GetRcConfiguration(Guid userId);
        string GetTicketConfiguration(Guid userId, int groupId);
        TagConfiguration GetTagConfiguration(int groupId);
        string GetTags(Guid userId);
        string CreateTag(Guid userId, string title, int? tagGroupId);
        string UpdateTag(Guid userId, int tagId, string title);
        void DeleteTag(Guid userId, int tagId);
        int CreateTagGroup(Guid userId, string title);
        string UpdateTagGroup(Guid userId, int tagGroupId, string title);
        void DeleteTagGroup(Guid userId, int tagGroupId);
        string GetGlobalProxyConfig();
        void SetGlobalProxyConfig(string config);
    }
}
