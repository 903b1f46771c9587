/*
 * Serves the store-utilization feature. Most methods run one stored procedure that returns a JSON
 * string, substitute an empty JSON value when nothing comes back, and otherwise pass the text
 * through CleanAngleBrackets. The two async methods ask the device-management server for custom
 * attributes, pairing a client for the connection with an access token looked up for the current
 * HTTP user. InsertCsvDataIntoTable writes an uploaded CSV under the server data path, then runs a
 * fixed sequence: prepare, bulk insert, load, and error report.
 */
using Dratavo.Data.SqlClient;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using System.Data;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services
{
    public class UtilizationService
    {
        private readonly IDatabase _database;
        private readonly IHttpContextAccessor _httpContextAccessor;

        private readonly IMobiControlClientProvider _mcClientProvider;
        private readonly ISessionService _sessionService;

        public UtilizationService(IDatabase database, IHttpContextAccessor httpContextAccessor, IMobiControlClientProvider mcClientProvider, ISessionService sessionService)
        {
            _database = database;
            _httpContextAccessor = httpContextAccessor;
            _mcClientProvider = mcClientProvider;
            _sessionService = sessionService;
        }

        /// <summary>
        /// Looks up the connection of a profile with type id 2, the same type id
        /// UpdateUtilizationProfile saves with. If the scalar read throws NullReferenceException,
        /// the method returns null instead of letting it escape, so callers must handle a null id.
        /// </summary>
        public byte? GetProfileMcConnectionId(int profileId)
        {
            var command = _database.CreateCommand("select McConnectionId from dw_Profile where ProfileId = @profileId and ProfileTypeId = 2");
            command.Parameters.Add("profileId", profileId, SqlDbType.Int);
            try	
            {
                return command.ExecuteScalar<byte>();
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns "[]" without calling the server when either the client or the token is missing.
        /// The token is applied to the client's connection before the request, so the request
        /// carries the token obtained for the identity of the current HTTP request.
        /// </summary>
        public async Task<string> GetCustomAttributes(int connectionId)
        {

            var service = await _mcClientProvider.GetMcPublicServiceClient(connectionId);

            var accessToken = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetIdentity(), connectionId);
            if (string.IsNullOrEmpty(accessToken) || service is null)
            {
                return "[]";
            }

            service.Connection.ApplyToken(accessToken);

            return await service.GetCustomAttributes();
        }

        /// <summary>
        /// Uses the same client and token steps as GetCustomAttributes, but asks for the attributes
        /// of a single device by its mcDeviceId.
        /// </summary>
        public async Task<string> GetDeviceCustomAttributes(int connectionId, string mcDeviceId)
        {
            var service = await _mcClientProvider.GetMcPublicServiceClient(connectionId);

            var accessToken = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetIdentity(), connectionId);
            if (string.IsNullOrEmpty(accessToken) || service is null)
            {
                return "[]";
            }

            service.Connection.ApplyToken(accessToken);

            return await service.GetDeviceCustomAttributes(mcDeviceId);
        }

        /// <summary>
        /// Falls back to an empty JSON object, where the list getters in this class fall back to an
        /// empty array.
        /// </summary>
        public string GetPsConfig()
        {
            var data = _database.StoredProcedures["ps_GetPSConfig"].ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "{}";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Sends profileId and userId without explicit SQL types, and an empty result becomes "[]".
        /// </summary>
        public string GetStores(int profileId, Guid userId)
        {
            var command = _database.StoredProcedures["ps_GetProfileStores"];
            command.Parameters.Add("profileId", profileId);
            command.Parameters.Add("userId", userId);

            var data = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Serializes the whole model to JSON and saves it as the config of a type-2 profile.
        /// profileId is an output parameter that is read only after ExecuteNonQuery, so the
        /// returned value is whatever id the procedure set.
        /// </summary>
        public int UpdateUtilizationProfile(UtilizationProfileModel utilizationProfile)
        {
            var dashboardConfig = JsonConvert.SerializeObject(utilizationProfile);

            var command = _database.StoredProcedures["conf_SetProfileV2"];
            command.Parameters.Add("config", dashboardConfig, SqlDbType.NVarChar);
            command.Parameters.Add("profileTypeId", 2);//Id=2 for Store Monitoring Module
            command.Parameters.Add("profileId", out Ref<int> profileId, SqlDbType.Int);
            command.ExecuteNonQuery();
            return (int)profileId;
        }

        /// <summary>
        /// Order matters here. The bytes go to a new GUID-named file, ps_PrepWallSrc runs before
        /// the bulk insert, ps_LoadWallSrc runs after it, and the ps_GetWallErrors text is
        /// returned. The path is built by plain concatenation, so the server path must end with a
        /// separator: "D:\Data\" gives "D:\Data\wall\&lt;guid&gt;.csv".
        /// </summary>
        public string InsertCsvDataIntoTable(byte[] buffer)
        {
            var serverNsPath = GetCsvFileLocation() + "wall\\";

            if (!Directory.Exists(serverNsPath))
            {
                Directory.CreateDirectory(serverNsPath);
            }

            var filePath = serverNsPath + Convert.ToString(Guid.NewGuid()) + ".csv";

            try
            {
                using (var stream = File.Create(filePath))
                {
                    stream.Write(buffer, 0, buffer.Length);
                }

                _ = _database.StoredProcedures["ps_PrepWallSrc"].ExecuteNonQuery();
                // Skips the header row (FIRSTROW=2) and reads comma-separated fields with double-quote
                // quoting and \n row ends. BULK INSERT opens the file from the SQL Server side, so
                // filePath must be reachable by the database server.
                var commandText = "BULK INSERT vw_StoreWallSrc FROM '" + filePath + "' WITH (FORMAT = 'CSV',FIELDQUOTE ='\"',FIRSTROW=2,FIELDTERMINATOR = ',',ROWTERMINATOR = '\\n',TABLOCK);";
                _ = _database.CreateCommand(commandText).ExecuteNonQuery();
                _ = _database.StoredProcedures["ps_LoadWallSrc"].ExecuteNonQuery();
                return _database.StoredProcedures["ps_GetWallErrors"].ExecuteScalar<string>();
            }
            finally
            {
                File.Delete(filePath);
            }
        }
        /// <summary>
        /// Returns the procedure's path unchanged, and callers append subfolder names to it
        /// directly.
        /// </summary>
        public string GetCsvFileLocation()
        {
            var dataPath = _database.StoredProcedures["xds_GetServerPath"].ExecuteScalar<string>();
            return dataPath;

        }
        public string GetWalls()
        {
            var data = _database.StoredProcedures["ps_GetWallsSrc"].ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Unlike the async overload, this reads custom attributes stored in the database and does
        /// not ask the device-management server.
        /// </summary>
        public string GetCustomAttributes()
        {
            var customAttributes = _database.StoredProcedures["ps_GetCustomAttributes"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(customAttributes))
            {
                return "[]";
            }
            return CleanAngleBrackets(customAttributes);
        }

        /// <summary>
        /// Maps TypeAttr, TypeValue and StoreName onto the procedure's three NVarChar parameters
        /// and returns nothing.
        /// </summary>
        public void UpdateUtilizationConfig(UtilizationConfigModel utilizationConfig)
        {
            var command = _database.StoredProcedures["ps_SetPSConfig"];
            command.Parameters.Add("deviceTypeAttribute", utilizationConfig.TypeAttr, SqlDbType.NVarChar);
            command.Parameters.Add("deviceTypeValue", utilizationConfig.TypeValue, SqlDbType.NVarChar);
            command.Parameters.Add("storeName", utilizationConfig.StoreName, SqlDbType.NVarChar);
            _ = command.ExecuteNonQuery();
        }

        /// <summary>
        /// Yields null when there is no HTTP context, no user, or an identity that is not a
        /// ClaimsIdentity. That value is passed to the session service unchanged.
        /// </summary>
        private ClaimsIdentity GetIdentity()
        {
            return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
        }

        /// <summary>
        /// Removes &lt;A&gt; and &lt;/A&gt; markers and decodes five entities. Because &amp;amp; is
        /// decoded last, "a &amp;lt; b &amp;amp;gt; c" becomes "a &lt; b &amp;gt; c" and not "a
        /// &lt; b &gt; c".
        /// </summary>
        private static string CleanAngleBrackets(string data)
        {
            return data.Replace("<A>", string.Empty)
                .Replace("</A>", string.Empty)
                .Replace("&gt;", ">", StringComparison.InvariantCulture)
                .Replace("&lt;", "<", StringComparison.InvariantCulture)
                .Replace("&le;", "<=", StringComparison.InvariantCulture)
                .Replace("&ge;", ">=", StringComparison.InvariantCulture)
                .Replace("&amp;", "&", StringComparison.InvariantCulture);// the & name will replace last so that it is not doubled up on the other HTML codes
        }
    }
}
