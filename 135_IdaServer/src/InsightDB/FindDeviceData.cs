/*
 * Runs stored-procedure lookups against the configured SQL Server database and returns mostly
 * their single scalar result, usually JSON text. Each public method opens its own connection from
 * the string read once in the constructor and disposes it on return. SearchDevice and
 * GetDevicesByFilter first resolve an instance id through GetMcIdFromDeviceId on that same
 * connection, then pass it to the main procedure. Missing results map to fallbacks: "[]", an empty
 * string, zero, an empty array or a default home location.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Ida.Server.Common;
using Ida.Server.Common.Models;
using Ida.Server.InsightDB.Interfaces;
using log4net;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Ida.Server.InsightDB
{
    internal sealed class FindDeviceData : IFindDeviceData
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FindDeviceData));
        private readonly string _sqlConnectionString;

        public FindDeviceData(IConfigurationService configuration)
        {
            // A null setting fails construction with InvalidOperationException instead of failing
            // later at the first query.
            _sqlConnectionString = configuration.Get().GlobalConfiguration["sqlConnectionString"]
                ?? throw new InvalidOperationException("Can't retrieve SQL connection string for FindDeviceData");
        }

        public async Task<string> GetDeviceData(string mcDeviceId)
        {
            // A null or empty id throws ArgumentException before any connection is opened.
            ArgumentException.ThrowIfNullOrEmpty(mcDeviceId);

            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            await using var cmd = new SqlCommand("landanix_GetFindDeviceData", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });

            var scalarResult = await cmd.ExecuteScalarAsync();

            // A null scalar (no rows) gives an empty string, and so does DBNull, whose ToString()
            // is empty; any other type is returned as its text.
            return scalarResult?.ToString() ?? string.Empty;
        }

        public async Task<string> SearchDevice(string dId, string searchText, string configId)
        {
            ArgumentException.ThrowIfNullOrEmpty(dId);
            ArgumentException.ThrowIfNullOrEmpty(searchText);

            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            // Runs on the already open connection; an unknown device falls back to instance id 1
            // rather than failing.
            var mcInstanceId = await GetMcIdFromDeviceId(con, dId);
            // A null, empty or non-GUID configId, e.g. "abc", becomes null and is sent as DBNull
            // below.
            Guid? normalizedConfigId = Guid.TryParse(configId, out var parsedConfigId) ? parsedConfigId : null;

            await using var cmd = new SqlCommand("landanix_GetDeviceSearch", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@expression", searchText) { SqlDbType = SqlDbType.NVarChar });
            cmd.Parameters.Add(new SqlParameter("@mcInstanceId", mcInstanceId) { SqlDbType = SqlDbType.SmallInt });
            cmd.Parameters.Add(new SqlParameter("@configId", SqlDbType.UniqueIdentifier) { Value = normalizedConfigId.HasValue ? (object)normalizedConfigId : DBNull.Value });

            var scalarResult = await cmd.ExecuteScalarAsync();
            // The "as string" cast maps both no row and DBNull to "[]".
            return scalarResult as string ?? "[]";
        }

        public async Task<string> GetDevicesByFilter(string dId, object filter, object selectedFilter, int showOffline)
        {
            ArgumentException.ThrowIfNullOrEmpty(dId);

            // Serialized before opening the connection; a null filter object becomes "{}" rather
            // than the text "null".
            var normalizedFilter = NormalizeJsonParameter(filter);
            var normalizedSelectedFilter = NormalizeJsonParameter(selectedFilter);

            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            var mcInstanceId = await GetMcIdFromDeviceId(con, dId);

            await using var cmd = new SqlCommand("landanix_GetDevicesByFilter", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // User and OS filters are always sent as NULL here.
            cmd.Parameters.Add(new SqlParameter("@userId", SqlDbType.UniqueIdentifier) { Value = DBNull.Value });
            cmd.Parameters.Add(new SqlParameter("@osId", SqlDbType.Int) { Value = DBNull.Value });
            // The short instance id is sent here as Int, whereas SearchDevice sends it as
            // SmallInt.
            cmd.Parameters.Add(new SqlParameter("@mcId", SqlDbType.Int) { Value = mcInstanceId });
            cmd.Parameters.Add(new SqlParameter("@showOffline", SqlDbType.Bit) { Value = showOffline });
            cmd.Parameters.Add(new SqlParameter("@filter", SqlDbType.NVarChar) { Value = normalizedFilter });
            cmd.Parameters.Add(new SqlParameter("@selectedFilter", SqlDbType.NVarChar) { Value = normalizedSelectedFilter });

            var scalarResult = await cmd.ExecuteScalarAsync();
            return scalarResult as string ?? "[]";
        }

        public async Task<string> GetAttributesByDeviceIds(IEnumerable<string> deviceIds)
        {
            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            await using var cmd = new SqlCommand("landanix_GetDeviceAttributes", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // Ids are joined into one comma-separated string, e.g. ["a","b"] becomes "a,b"; an
            // empty sequence sends "".
            cmd.Parameters.Add(new SqlParameter("@deviceIds", string.Join(',', deviceIds)) { SqlDbType = SqlDbType.NVarChar });

            var scalarResult = await cmd.ExecuteScalarAsync();
            return scalarResult as string ?? "[]";
        }

        public async Task<DeviceAttribute[]> FetchDeviceAttributesAsync(string deviceId)
        {
            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            await using var cmd = new SqlCommand("landanix_GetAllDeviceAttributes", con);
            cmd.CommandType = CommandType.StoredProcedure;
            // A null deviceId is sent as DBNull instead of leaving the parameter without a value.
            cmd.Parameters.Add(new SqlParameter("@deviceId", deviceId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar });

            var scalarResult = await cmd.ExecuteScalarAsync();
            var json = scalarResult as string ?? "[]";
            // A JSON "null" result deserializes to null and becomes an empty array; malformed JSON
            // throws JsonException.
            return JsonSerializer.Deserialize<DeviceAttribute[]>(json) ?? Array.Empty<DeviceAttribute>();
        }

        public async Task<int> FetchDeviceHuntCountAsync(string deviceId)
        {
            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            await using var cmd = new SqlCommand("landanix_GetDeviceHuntCount", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@deviceId", SqlDbType.NVarChar) { Value = deviceId });

            var scalarResult = await cmd.ExecuteScalarAsync();
            // Only a boxed int counts; no row, DBNull or any other numeric type returns 0.
            return scalarResult as int? ?? 0;
        }

        public async Task<DeviceHomeLocation> GetDeviceHomeLocationAsync(string deviceId)
        {
            await using var con = new SqlConnection(_sqlConnectionString);
            await con.OpenAsync();

            await using var cmd = new SqlCommand("landanix_GetDeviceHomeLocation", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });

            await using var reader = await cmd.ExecuteReaderAsync();
            // No row yields a false flag with empty strings; with a row, column 0 must be a
            // non-null boolean while columns 1 and 2 may be NULL.
            if (!await reader.ReadAsync())
            {
                return new DeviceHomeLocation(false, string.Empty, string.Empty);
            }

            return new DeviceHomeLocation(
                reader.GetBoolean(0),
                reader.IsDBNull(1) ? string.Empty : reader.GetString(1),
                reader.IsDBNull(2) ? string.Empty : reader.GetString(2));
        }

        /// <summary>
        /// Falls back to 1 with a warning when the scalar is null or its text does not parse as a
        /// short, e.g. DBNull gives "" and "70000" overflows, both giving 1.
        /// </summary>
        private async Task<short> GetMcIdFromDeviceId(SqlConnection con, string mcDeviceId)
        {
            await using var cmd = new SqlCommand("landanix_GetMcIdFromDeviceId", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@dId", SqlDbType.NVarChar) { Value = mcDeviceId });

            var scalarResult = await cmd.ExecuteScalarAsync();
            if (scalarResult == null || !short.TryParse(scalarResult.ToString(), out var mcInstanceId))
            {
                Log.WarnFormat("MC Id not found for deviceId: {0}", mcDeviceId);
                mcInstanceId = 1;
            }

            return mcInstanceId;
        }

        /// <summary>
        /// JsonSerializer.Serialize(null) produces "null", which is swapped for "{}" so the
        /// procedures receive an empty JSON object.
        /// </summary>
        private string NormalizeJsonParameter(object value)
        {
            var serialized = JsonSerializer.Serialize(value);
            return string.Equals(serialized, "null", StringComparison.OrdinalIgnoreCase) ? "{}" : serialized;
        }
    }
}
