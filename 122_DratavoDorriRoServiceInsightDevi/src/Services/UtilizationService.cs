/*
 * Serves utilization data. Several reads go through named stored procedures and return
 * tag-stripped strings, with "[]" or "{}" for blank results. Profiles and config are written
 * through procedures, and custom attributes are read from MobiControl with the current user's
 * session token. The CSV import runs ps_PrepWallSrc, then bulk-copies the file into
 * vw_StoreWallSrc over its own SqlBulkCopy connection. It then runs ps_LoadWallSrc and returns the
 * scalar from ps_GetWallErrors. Profile type 2 is hard-coded in both the id lookup and the profile
 * update.
 */
using CsvHelper;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    public class UtilizationService
    {
        private readonly IDatabase _dataBase;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IMobiControlClientProvider _mobiControlClientProvider;
        private readonly ISessionService _sessionService;

        public UtilizationService(IDatabase database, IHttpContextAccessor httpContextAccessor, IMobiControlClientProvider mcClientProvider, ISessionService sessionService,
                                  IConfigurationManager configurationManager)
        {
            _dataBase = database;
            _httpContextAccessor = httpContextAccessor;
            _mobiControlClientProvider = mcClientProvider;
            _sessionService = sessionService;
            // Read once at construction from the InsightDwDatabaseConnection setting; only the
            // bulk copy uses it.
            ConnectionString = configurationManager.GetConnectionString("InsightDwDatabaseConnection");
        }

        private string ConnectionString { get; }

        public byte? GetProfileMcConnectionId(int profileId)
        {
            // Uses inline SQL with a bound parameter. The fixed ProfileTypeId 2 is the same value
            // UpdateUtilizationProfile passes.
            var query = "select McConnectionId from dw_Profile where ProfileId = @profileId and ProfileTypeId = 2";
            var cmd = _dataBase.CreateCommand(query);

            cmd.Parameters.Add("profileId", profileId, SqlDbType.Int);

            byte? result;
            // Any NullReferenceException raised by the scalar read becomes a null result; other
            // exceptions propagate.
            try
            {
                result = cmd.ExecuteScalar<byte>();
            }
            catch (NullReferenceException)
            {
                result = null;
            }

            return result;
        }

        public async Task<string> GetCustomAttributes(int connectionId)
        {
            var mcService = await _mobiControlClientProvider.GetMcPublicServiceClient(connectionId);
            var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetClaimsIdentity()!, connectionId);

            if (string.IsNullOrEmpty(token) || mcService == null)
            {
                return "[]";
            }
            mcService.Connection.ApplyToken(token);
            return await mcService.GetCustomAttributes();
        }
        /// <summary>
        /// Follows the GetCustomAttributes pattern: fetch the client and token, return "[]" if
        /// either is missing, apply the token, then query one device.
        /// </summary>
        public async Task<string> GetDeviceCustomAttributes(int connectionId, string mcDeviceId)
        {
            var mcService = await _mobiControlClientProvider.GetMcPublicServiceClient(connectionId);
            var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetClaimsIdentity()!, connectionId);

            if (string.IsNullOrEmpty(token) || mcService == null)
            {
                return "[]";
            }
            mcService.Connection.ApplyToken(token);
            return await mcService.GetDeviceCustomAttributes(mcDeviceId);
        }

        public string GetPsConfig()
        {
            var result = _dataBase.StoredProcedures["ps_GetPSConfig"].ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(result))
            {
                // The config is an object, so the blank fallback is "{}".
                return "{}";
            }
            return DeleteTags(result!);
        }


        public string GetStores(int profileId, Guid userId)
        {
            var cmdStore = _dataBase.StoredProcedures["ps_GetProfileStores"];

            cmdStore.Parameters.Add("profileId", profileId);
            cmdStore.Parameters.Add("userId", userId);

            var result = cmdStore.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(result))
            {
                return "[]";
            }
            return DeleteTags(result!);
        }

        public int UpdateUtilizationProfile(UtilizationProfileModel utilizationProfile)
        {
            var json = JsonConvert.SerializeObject(utilizationProfile);
            var cmdSetProfile = _dataBase.StoredProcedures["conf_SetProfileV2"];
            cmdSetProfile.Parameters.Add("config", json, SqlDbType.NVarChar);
            // The profile type is the literal 2, not taken from the model.
            cmdSetProfile.Parameters.Add("profileTypeId", 2);
            cmdSetProfile.Parameters.Add("profileId", out Ref<int> profileId, SqlDbType.Int);
            cmdSetProfile.ExecuteNonQuery();
            // The output parameter is read only after the procedure has executed.
            return profileId;
        }


        public async Task<string> InsertCsvDataIntoTable(Stream fileStream)
        {
            // Must complete before the bulk copy starts, since the copy writes into the view this
            // procedure precedes.
            _dataBase.StoredProcedures["ps_PrepWallSrc"].ExecuteNonQuery();

            using var reader = new StreamReader(fileStream);
            using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);
            using var dr = new CsvDataReader(csv);
            // SqlBulkCopy opens its own connection from ConnectionString, separate from the
            // commands run through _dataBase.
            using var bulkCopy = new SqlBulkCopy(ConnectionString);
            //Set the database table name
            bulkCopy.DestinationTableName = "vw_StoreWallSrc";

            // Rows are sent 5,000 per batch, so 12,000 rows go in three batches; each bulk
            // operation may take up to 60 seconds.
            bulkCopy.BatchSize = 5_000;
            bulkCopy.BulkCopyTimeout = 60;

            // With no ColumnMappings set, SqlBulkCopy maps source columns to destination columns
            // by position. The CSV column order must therefore match the view.
            await bulkCopy.WriteToServerAsync(dr);
            await _dataBase.StoredProcedures["ps_LoadWallSrc"].ExecuteNonQueryAsync();
            // Returned as is, without DeleteTags or a blank fallback, so callers may receive null
            // or an empty string.
            return await _dataBase.StoredProcedures["ps_GetWallErrors"].ExecuteScalarAsync<string>();
        }

        public string GetWalls()
        {
            var result = _dataBase.StoredProcedures["ps_GetWallsSrc"].ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(result))
            {
                return "[]";
            }
            return DeleteTags(result!);
        }

        /// <summary>
        /// This parameterless overload reads attributes from the database. The async overload reads
        /// them from MobiControl instead.
        /// </summary>
        public string GetCustomAttributes()
        {
            var result = _dataBase.StoredProcedures["ps_GetCustomAttributes"].ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(result))
            {
                return "[]";
            }
            return DeleteTags(result!);
        }

        /// <summary>
        /// All three values are sent as NVarChar to ps_SetPSConfig.
        /// </summary>
        public void UpdateUtilizationConfig(UtilizationConfigModel utilizationConfig)
        {
            var cmdSetPsConfig = _dataBase.StoredProcedures["ps_SetPSConfig"];

            cmdSetPsConfig.Parameters.Add("deviceTypeAttribute", utilizationConfig.TypeAttr, SqlDbType.NVarChar);
            cmdSetPsConfig.Parameters.Add("deviceTypeValue", utilizationConfig.TypeValue, SqlDbType.NVarChar);
            cmdSetPsConfig.Parameters.Add("storeName", utilizationConfig.StoreName, SqlDbType.NVarChar);
            cmdSetPsConfig.ExecuteNonQuery();
        }


        private ClaimsIdentity? GetClaimsIdentity()
        {
            return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
        }

        /// <summary>
        /// Same decoding as in ProfileService: "&amp;amp;" is replaced last, so "&amp;amp;gt;"
        /// becomes "&amp;gt;".
        /// </summary>
        private static string DeleteTags(string input)
        {
            return input.Replace("<A>", string.Empty).Replace("</A>", string.Empty).Replace("&gt;", ">", StringComparison.InvariantCulture)
                .Replace("&lt;", "<", StringComparison.InvariantCulture).Replace("&le;", "<=", StringComparison.InvariantCulture).Replace("&ge;", ">=", StringComparison.InvariantCulture).Replace("&amp;", "&", StringComparison.InvariantCulture);

        }
    }
}
