using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Account.RestApi.Providers
{
    /// <summary>
    /// The account service's settings in the system database: user settings and setting classes
    /// through the settings store, the global proxy as a global setting, API clients through the
    /// API client provider, and the integration, remote control, ticket and tag data through the
    /// database's stored procedures, which answer JSON as one value.
    /// </summary>
    public sealed class SqlConfigDbProvider : IConfigDbProvider
    {
        private const string GlobalProxySettingName = "global-proxy";

        private readonly string m_connectionString;
        private readonly ISettingsDataProvider m_settings;
        private readonly IApiClientProvider m_apiClients;
        private readonly IIdentity m_identity;

        public SqlConfigDbProvider(string connectionString, ISettingsDataProvider settings, IApiClientProvider apiClients, IIdentity identity)
        {
            m_connectionString = connectionString;
            m_settings = settings ?? throw new ArgumentNullException(nameof(settings));
            m_apiClients = apiClients ?? throw new ArgumentNullException(nameof(apiClients));
            m_identity = identity;
        }

        public string GetAccountServiceConfig(Guid userId)
            => JsonConvert.SerializeObject(new DefaultConfigurationProvider(m_settings, null, null, userId).ReadConfiguration<AccountServiceConfig>());

        /// <summary>The user's own setting of that name, "{}" when the user has none.</summary>
        public string GetUserConfig(Guid userId, string key)
            => m_settings.GetAll(null).FirstOrDefault(s => s.UserId == userId && s.GroupId == null && string.Equals(s.Name, key, StringComparison.OrdinalIgnoreCase))?.Data ?? "{}";

        public void SetUserConfig(Guid userId, string key, object value)
            => m_settings.Update(new[] { new SettingsData { UserId = userId, Name = key, Data = JsonConvert.SerializeObject(value) } });

        public string GetMcIntegrationConfig(Guid userId) => ExecuteString("im_GetMcIntegrationConfig", User(userId));

        public string UpdateMcIntegrationConfig(Guid userId, string config)
            => ExecuteString("im_UpdateMcIntegrationConfig", User(userId), Text("@config", config));

        /// <summary>The API clients other than the default one, as the system service lists them.</summary>
        public async Task<string> GetApiClients(Guid userId)
            => JsonConvert.SerializeObject((await m_apiClients.GetAllAsync()).Where(c => !c.IsDefault));

        public ApiClientModel AddApiClient(ApiClientModel apiClient, Guid userId)
            => m_apiClients.AddAsync(apiClient, m_identity).GetAwaiter().GetResult();

        public void DeleteApiClient(Guid userId, string clientId) => m_apiClients.DeleteAsync(clientId).GetAwaiter().GetResult();

        public string GetRcConfiguration(Guid userId) => ExecuteString("im_GetRcConfiguration", User(userId));

        public string GetTicketConfiguration(Guid userId, int groupId)
            => ExecuteString("im_GetTicketConfiguration", User(userId), Int("@groupId", groupId));

        public TagConfiguration GetTagConfiguration(int groupId)
            => new DefaultConfigurationProvider(m_settings, null, groupId, null).ReadConfiguration<TagConfiguration>();

        public string GetTags(Guid userId) => ExecuteString("im_GetTags", User(userId));

        public string CreateTag(Guid userId, string title, int? tagGroupId)
            => ExecuteString("im_CreateTag", User(userId), Text("@title", title), new SqlParameter("@tagGroupId", (object)tagGroupId ?? DBNull.Value) { SqlDbType = SqlDbType.Int });

        public string UpdateTag(Guid userId, int tagId, string title)
            => ExecuteString("im_UpdateTag", User(userId), Int("@tagId", tagId), Text("@title", title));

        public void DeleteTag(Guid userId, int tagId) => ExecuteString("im_DeleteTag", User(userId), Int("@tagId", tagId));

        public int CreateTagGroup(Guid userId, string title)
            => Convert.ToInt32(ExecuteString("im_CreateTagGroup", User(userId), Text("@title", title)), CultureInfo.InvariantCulture);

        public string UpdateTagGroup(Guid userId, int tagGroupId, string title)
            => ExecuteString("im_UpdateTagGroup", User(userId), Int("@tagGroupId", tagGroupId), Text("@title", title));

        public void DeleteTagGroup(Guid userId, int tagGroupId) => ExecuteString("im_DeleteTagGroup", User(userId), Int("@tagGroupId", tagGroupId));

        /// <summary>The global proxy setting as the location service reads it (decrypted by the procedure).</summary>
        public string GetGlobalProxyConfig()
            => Execute(command =>
            {
                using var reader = command.ExecuteReader();
                return reader.Read() ? reader["StrValue"] as string : null;
            }, "im_GetGlobalConfig", Text("@Name", GlobalProxySettingName), new SqlParameter("@Encrypt", true) { SqlDbType = SqlDbType.Bit });

        public void SetGlobalProxyConfig(string config) => m_settings.SetGlobalSetting(GlobalProxySettingName, null, config);

        private static SqlParameter User(Guid userId) => new("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier };

        private static SqlParameter Int(string name, int value) => new(name, value) { SqlDbType = SqlDbType.Int };

        private static SqlParameter Text(string name, string value) => new(name, (object)value ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar };

        /// <summary>The first value the procedure answers, as text (null when it answers none).</summary>
        private string ExecuteString(string procedure, params SqlParameter[] parameters)
            => Execute(command => command.ExecuteScalar() is { } value && value != DBNull.Value ? Convert.ToString(value, CultureInfo.InvariantCulture) : null, procedure, parameters);

        private T Execute<T>(Func<SqlCommand, T> run, string procedure, params SqlParameter[] parameters)
        {
            using var connection = new SqlConnection(m_connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = procedure;
            command.Parameters.AddRange(parameters);
            return run(command);
        }
    }
}
