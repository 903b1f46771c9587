/*
 * Wraps a set of stored procedures used for finding devices. Each public method takes its command
 * from the injected database's StoredProcedures indexer, adds typed parameters and runs it as a
 * scalar, a non-query, or a row collection. FillNearByDeviceData maps rows for all four location
 * queries, and BuildDeviceLocationCommand builds the command for both the sync and async
 * device-location calls. Hunt sessions are identified by an int: CreateHuntSession returns one,
 * and the logging, lock, keep-alive, close and read methods take one. Several JSON-returning
 * methods return "[]" for empty results and strip <A> wrapper tags.
 */
using Dratavo.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    internal class FindDeviceDataProvider : IFindDeviceDataProvider
    {
        /// <summary>
        /// The only state the class holds; every query goes through this database.
        /// </summary>
        private readonly IDatabase _database;

        public FindDeviceDataProvider(IDatabase database)
        {
            _database = database;
        }

        public int TryGetDeviceLandanixId(string deviceId)
        {
            var command = _database.StoredProcedures["xds_GetLandanix"];

            command.Parameters.Add("McDeviceId", deviceId, SqlDbType.NChar);

            // The procedure's result is read as a nullable short and widened to int on return.
            var landanix = command.ExecuteScalar<short?>();

            // A null scalar (device unknown) becomes -1, so callers must treat -1 as "no Landanix id"
            // rather than a valid value.
            return landanix ?? -1;
        }

        public int CreateHuntSession(string deviceId, string huntDeviceId)
        {
            var command = _database.StoredProcedures["fd_CreateHuntSession"];

            command.Parameters.Add("mcDeviceId", deviceId, SqlDbType.NVarChar);

            command.Parameters.Add("mcHuntDeviceId", huntDeviceId, SqlDbType.NVarChar);

            var result = command.ExecuteScalar<int?>();

            // A null scalar gives -1, the same "no value" convention as TryGetDeviceLandanixId, so
            // callers must not treat -1 as a session id.
            return result ?? -1;
        }

        /// <summary>
        /// When message is omitted, an empty string is sent rather than a null parameter.
        /// </summary>
        public void AddStatusLog(int sessionId, string messageType, string source, string message = "")
        {
            var command = _database.StoredProcedures["fd_AddStatusLog"];

            command.Parameters.Add("sessionId", sessionId, SqlDbType.Int);
            command.Parameters.Add("messageType", messageType, SqlDbType.NVarChar);
            command.Parameters.Add("source", source, SqlDbType.NVarChar);
            command.Parameters.Add("message", message, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        public void CloseHuntSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_CloseHuntSession"];

            command.Parameters.Add("sessionId", sessionId, SqlDbType.Int);

            command.ExecuteNonQuery();
        }

        public void ClearHuntStatusLog(int sessionId)
        {
            ICommand command = _database.StoredProcedures["fd_ClearStatusLog"];

            command.Parameters.Add("sessionId", sessionId, SqlDbType.Int);

            command.ExecuteNonQuery();
        }

        public string HuntDeviceInfo(string mcDeviceId)
        {
            var command = _database.StoredProcedures["fd_GetDeviceData"];

            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);

            // Returns the raw scalar text; FindDeviceInfoCommandProcessor parses it with
            // FindDeviceInfo.FromJson.
            return command.ExecuteScalar<string>();
        }

        /// <summary>
        /// Coordinates here are decimal and sent as SqlDbType.Decimal, while GetNearbyIndoorDevices
        /// takes doubles sent as Float; count defaults to 5 and is passed through unchanged.
        /// </summary>
        public Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyDevices(Guid userId, string mcDeviceId, decimal latitude, decimal longitude,
            int radius, int count = 5)
        {
            var command = _database.StoredProcedures["fd_GetNearbyDevices"];

            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);
            command.Parameters.Add("latitude", latitude, SqlDbType.Decimal);
            command.Parameters.Add("longitude", longitude, SqlDbType.Decimal);
            command.Parameters.Add("radius", radius, SqlDbType.Int);
            command.Parameters.Add("count", count, SqlDbType.Int);

            // Each result row is mapped with FillNearByDeviceData.
            return command.ExecuteCollectionAsync(FillNearByDeviceData);
        }

        public Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyIndoorDevices(Guid userId, string mcDeviceId, double latitude,
            double longitude, int radius, int count = 5)
        {
            var command = _database.StoredProcedures["fd_GetNearbyIndoorDevices"];

            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);
            command.Parameters.Add("latitude", latitude, SqlDbType.Float);
            command.Parameters.Add("longitude", longitude, SqlDbType.Float);
            command.Parameters.Add("radius", radius, SqlDbType.Int);
            command.Parameters.Add("count", count, SqlDbType.Int);

            // Rows use the same mapper as the outdoor query, so both procedures must return the
            // dId, name, lastLoc, group, time, distance and groupRef columns.
            return command.ExecuteCollectionAsync(FillNearByDeviceData);
        }

        public Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            // This method shares BuildDeviceLocationCommand with GetDeviceLocation and differs
            // from it only in running asynchronously.
            var command = BuildDeviceLocationCommand(userId, deviceIds, latitude, longitude);
            return command.ExecuteCollectionAsync(FillNearByDeviceData);
        }

        public Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceIndoorLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            // Guid.Empty is sent as a null user id, in the same way as in
            // BuildDeviceLocationCommand.
            var userIdValue = userId != Guid.Empty ? (Guid?)userId : null;
            var command = _database.StoredProcedures["fd_GetDeviceIndoorLocation"];

            command.Parameters.Add("userId", userIdValue, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("latitude", latitude, SqlDbType.Float);
            command.Parameters.Add("longitude", longitude, SqlDbType.Float);
            // Device ids go as one comma-joined string, e.g. ["a","b"] becomes "a,b"; an empty
            // sequence sends an empty string.
            command.Parameters.Add("devices", string.Join(',', deviceIds), SqlDbType.NVarChar);

            return command.ExecuteCollectionAsync(FillNearByDeviceData);
        }

        public IReadOnlyCollection<NearbyDeviceData> GetDeviceLocation(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            var command = BuildDeviceLocationCommand(userId, deviceIds, latitude, longitude);
            return command.ExecuteCollection(FillNearByDeviceData);
        }

        public async Task<DeviceCoordinate> GetDeviceCoordinate(string mcDeviceId)
        {
            var command = _database.StoredProcedures["fd_GetDeviceCoordinates"];

            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);
            // Columns are found by name with GetOrdinal and read with typed getters without a
            // DBNull check.
            var result = await command.ExecuteCollectionAsync(record =>
            {
                return new DeviceCoordinate(record.GetDateTime(record.GetOrdinal("LastUpdated")),
                    record.GetDecimal(record.GetOrdinal("Latitude")), 
                    record.GetDecimal(record.GetOrdinal("Longitude")),
                    record.GetString(record.GetOrdinal("McDeviceId")));
            });

            // Only the first row is used; with no rows the result is the type's default.
            return result.FirstOrDefault();
        }

        public SessionInfo[] GetSessions(string? configId, string deviceId = null)
        {
            var command = _database.StoredProcedures["fd_GetSessions"];

            // The configId parameter is added only when configId is not null, while mcDeviceId is
            // always added, even as null; a non-GUID configId makes Guid.Parse throw a
            // FormatException.
            if (configId != null) command.Parameters.Add("configId", Guid.Parse(configId), SqlDbType.UniqueIdentifier);
            command.Parameters.Add("mcDeviceId", deviceId, SqlDbType.NVarChar);

            // Each column is turned into text with ToString and then parsed. Location, time and
            // distance are checked with IsDBNull first, so only those columns may be null; sId,
            // locked and startTime must hold integer text.
            return command.ExecuteCollection(record =>
            {
                var session = new SessionInfo
                {
                    SessionId = int.Parse(record["sId"].ToString()),
                    MessingDevice = new BasicDeviceInfo
                    {
                        Name = record["missingDevName"].ToString(),
                        GroupPath = record["missingDevGroup"].ToString(),
                        McId = record["missingDevId"].ToString(),
                        Location = record.IsDBNull(record.GetOrdinal("missingDevLoc")) ? null : record["missingDevLoc"].ToString(),
                        Time = record.IsDBNull(record.GetOrdinal("missingDevTime"))
                            ? null
                            : int.Parse(record["missingDevTime"].ToString())
                    },
                    HunterDevice = new BasicDeviceInfo
                    {
                        Name = record["hunterDevName"].ToString(),
                        GroupPath = record["hunterDevGroup"].ToString(),
                        McId = record["hunterDevId"].ToString(),
                        Location = record.IsDBNull(record.GetOrdinal("hunterDevLoc")) ? null : record["hunterDevLoc"].ToString(),
                        Time = record.IsDBNull(record.GetOrdinal("hunterDevTime")) ? null : int.Parse(record["hunterDevTime"].ToString()),
                        Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : float.Parse(record["distance"].ToString())
                    },
                    Locked = int.Parse(record["locked"].ToString()),
                    StartTime = int.Parse(record["startTime"].ToString())
                };

                return session;
            }).ToArray();
        }

        /// <summary>
        /// Returns the int scalar from fd_LockSession; the session procedures in this group name
        /// their parameter sId, unlike sessionId in the status-log procedures.
        /// </summary>
        public int LockSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_LockSession"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);
            return command.ExecuteScalar<int>();
        }

        public void UnlockSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_UnlockSession"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);
            command.ExecuteNonQuery();
        }

        public void SessionKeepAlive(int sessionId)
        {
            // The procedure is run for its effect only, and no result is read back.
            var command = _database.StoredProcedures["fd_SessionKeepAlive"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Two procedures run one after the other: first all log rows for the session, then a
        /// single row giving its device ids.
        /// </summary>
        public SessionData GetSessionData(int sessionId)
        {
            var sessionlogCommand = _database.StoredProcedures["fd_GetSessionLog"];

            sessionlogCommand.Parameters.Add("sId", sessionId, SqlDbType.Int);

            var sessionLog = sessionlogCommand.ExecuteCollection(record =>
            {
                // Message falls back to an empty string when the indexer gives null, and time must
                // be integer text.
                var sessionLog = new SessionLog
                {
                    MessageType = record["msgType"].ToString(),
                    Source = record["source"].ToString(),
                    Message = record["msg"]?.ToString() ?? string.Empty,
                    Time = int.Parse(record["time"].ToString())
                };
                return sessionLog;
            });

            var sessionInfoCommand = _database.StoredProcedures["fd_GetSessionInfo"];

            sessionInfoCommand.Parameters.Add("sId", sessionId, SqlDbType.Int);

            // The callback reads at most one row; the anonymous type only carries the two ids to
            // the return below.
            var sessionInfo = sessionInfoCommand.ExecuteReader(reader =>
            {
                if (reader.Read())
                {
                    return new
                    {
                        DeviceId = reader["dId"].ToString(),
                        HuntDeviceId = reader["hdId"].ToString()
                    };
                }
                return null;
            });

            // If the session info procedure returns no row, sessionInfo is null and both ids stay
            // null.
            return new SessionData
            {
                DeviceId = sessionInfo?.DeviceId,
                HuntDeviceId = sessionInfo?.HuntDeviceId,
                Messages = sessionLog.ToArray()
            };
        }

        public int GetMcInstance(string deviceId)
        {
            var command = _database.StoredProcedures["fd_GetMcIdFromDeviceId"];

            command.Parameters.Add("dId", deviceId, SqlDbType.NVarChar);

            // The scalar is read as a byte and widened to int, so instance ids fit in 0–255.
            return command.ExecuteScalar<byte>();
        }

        public int GetMcInstance(int profileId)
        {
            var command = _database.StoredProcedures["fd_GetMcIdFromProfileId"];

            // Works like the device-id overload but resolves the instance from a profile id.
            command.Parameters.Add("profileId", profileId, SqlDbType.NVarChar);

            return command.ExecuteScalar<byte>();
        }


        /// <summary>
        /// Retrieve custom attibutes using procedure 'conf_getCustomAttributes' 
        /// and strip the &lt;A&gt; wrapper tags.
        /// </summary>
        public string GetCustomAttributes(string cId)
        {
            //Get Mc instance id from cid
            var getMCIdCommand = _database.StoredProcedures["fd_GetMcIdFromCid"];

            // cId must be a GUID string, otherwise Guid.Parse throws a FormatException.
            getMCIdCommand.Parameters.Add("cId", Guid.Parse(cId), SqlDbType.UniqueIdentifier);

            //Mc id
            var mcIdCommand = getMCIdCommand.ExecuteScalar<byte>();

            // The instance id is widened from byte to int and then sent as SmallInt to the
            // attributes procedure.
            int mcInstanceId = mcIdCommand;

            var command = _database.StoredProcedures["conf_getCustomAttributes"];

            command.Parameters.Add("mcInstanceId", mcInstanceId, SqlDbType.SmallInt);

            // Get the custom attributes based on mc instance id
            var attributes = command.ExecuteScalar<string>();

            // A null, empty or whitespace result becomes "[]", so callers always get array text.
            if (string.IsNullOrWhiteSpace(attributes))
            {
                return "[]";
            }

            // Only the wrapper tags are removed, e.g. "<A>[{\"k\":1}]</A>" becomes "[{\"k\":1}]".
            attributes = attributes.Replace("<A>", "", StringComparison.InvariantCulture)
                .Replace("</A>", "", StringComparison.InvariantCulture);

            return attributes;

        }

        /// <summary>
        /// showOffline is an int sent as Bit, and mcId and userId may be null.
        /// </summary>
        public string GetDevicesByFilter(Guid? userId, int osId, int? mcId, int showOffline, string selectedFilter)
        {
            var command = _database.StoredProcedures["fd_GetDevicesByFilter"];

            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("osId", osId, SqlDbType.TinyInt);
            command.Parameters.Add("mcId", mcId, SqlDbType.Int);
            command.Parameters.Add("showOffline", showOffline, SqlDbType.Bit);
            // The literal text "null" is replaced with "{}"; any other value is passed unchanged.
            command.Parameters.Add("selectedFilter", selectedFilter.Equals("null") ? "{}" : selectedFilter,
                SqlDbType.NVarChar);

            return command.ExecuteScalar<string>();
        }


        /// <summary>
        /// Shared row mapper for the nearby and location queries. time is cast straight to int, so
        /// that column must be an int, while distance goes through Convert.ToSingle and accepts any
        /// convertible numeric type.
        /// </summary>
        private static NearbyDeviceData FillNearByDeviceData(IDataRecord record)
        {
            var nearbyDevice = new NearbyDeviceData
            {
                DeviceId = record["dId"].ToString(),
                Name = record["name"].ToString(),
                LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                DeviceGroup = record["group"].ToString(),
                Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                Distance = record.IsDBNull(record.GetOrdinal("distance"))
                    ? null
                    : Convert.ToSingle(record["distance"]),
                GroupReferenceId = record["groupRef"].ToString()
            };

            return nearbyDevice;
        }

        private ICommand BuildDeviceLocationCommand(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            // Turning Guid.Empty into null lets callers pass an empty id to mean no user.
            Guid? userIdValue = userId != Guid.Empty ? userId : (Guid?)null;
            var command = _database.StoredProcedures["fd_GetDeviceLocation"];

            command.Parameters.Add("userId", userIdValue, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("latitude", latitude, SqlDbType.Decimal);
            command.Parameters.Add("longitude", longitude, SqlDbType.Decimal);
            // The devices parameter is built by the same comma join as in
            // GetDeviceIndoorLocationAsync.
            command.Parameters.Add("devices", string.Join(',', deviceIds), SqlDbType.NVarChar);

            return command;
        }

        public int InHuntSession(string deviceId)
        {
            var command = _database.StoredProcedures["fd_IsDeviceInHunt"];

            command.Parameters.Add("dId", deviceId, SqlDbType.NVarChar);

            // Returns the procedure's int scalar as it is.
            return command.ExecuteScalar<int>();
        }

        public void MarkDeviceLostStatus(MarkDeviceLostRequest markAsLostRequest)
        {
            // The request's device list is joined with commas into one devices parameter.
            var deviceIds = string.Join(",", markAsLostRequest.DeviceList);

            var command = _database.StoredProcedures["fd_SetDeviceLostStatus"];

            command.Parameters.Add("devices", deviceIds, SqlDbType.NVarChar);
            // The IsLost flag and message are sent with the same device string, so one call sets
            // the status of every listed device.
            command.Parameters.Add("isLost", markAsLostRequest.IsLost, SqlDbType.Bit);
            command.Parameters.Add("message", markAsLostRequest.Message, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        #region Snooze / Unsnooze

        public void SnoozeDevice(SnoozeDeviceRequest snoozeInfo)
        {
            // EndTime is Unix milliseconds converted to a UTC DateTime; a missing EndTime sends a
            // null expiresAt.
            var endTime = snoozeInfo.EndTime.HasValue
                ? DateTimeOffset.FromUnixTimeMilliseconds(snoozeInfo.EndTime.Value).UtcDateTime
                : (DateTime?)null;

            var deviceIds = string.Join(',', snoozeInfo.DeviceList);

            var command = _database.StoredProcedures["fd_SnoozeDevice"];

            command.Parameters.Add("devices", deviceIds, SqlDbType.NVarChar);
            command.Parameters.Add("expiresAt", endTime, SqlDbType.DateTime2);
            // Reason is sent as TinyInt, and the request's Message goes in as additionalInfo.
            command.Parameters.Add("reason", snoozeInfo.Reason, SqlDbType.TinyInt);
            command.Parameters.Add("additionalInfo", snoozeInfo.Message, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        public void UnsnoozeDevice(UnsnoozeDeviceRequest devices)
        {
            // Unsnoozing needs only the comma-joined device ids.
            var deviceIds = string.Join(',', devices.DeviceList);

            var command = _database.StoredProcedures["fd_UnsnoozeDevice"];

            command.Parameters.Add("devices", deviceIds, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        #endregion

        #region Email History

        public string GetEmailHistory()
        {
            var command = _database.StoredProcedures["fd_GetEmailHistory"];

            string emailHistoryString = command.ExecuteScalar<string>();

            // An empty result gives "[]" and the <A> tags are stripped, the same handling as in
            // GetCustomAttributes.
            if (string.IsNullOrWhiteSpace(emailHistoryString))
            {
                return "[]";
            }

            return emailHistoryString
                .Replace("<A>", "", StringComparison.InvariantCulture)
                .Replace("</A>", "", StringComparison.InvariantCulture);
        }

        public void LogEmailHistory(int profileId, RiskType riskType, DateTime sentAt)
        {
            var command = _database.StoredProcedures["fd_LogEmailHistory"];

            command.Parameters.Add("profileId", profileId, SqlDbType.Int);
            // The RiskType value is passed with SqlDbType.Int.
            command.Parameters.Add("riskType", riskType, SqlDbType.Int);
            command.Parameters.Add("sentAt", sentAt, SqlDbType.DateTime2);

            command.ExecuteNonQuery();
        }

        #endregion

        #region Profile Report

        public string GetProfileReport(int profileId, DateTime lastReportTime)
        {
            var command = _database.StoredProcedures["fd_GenerateProfileReport"];

            command.Parameters.Add("profileId", profileId, SqlDbType.Int);
            command.Parameters.Add("lastReportTimestamp", lastReportTime, SqlDbType.DateTime2);

            // The report is built from data after lastReportTimestamp as the procedure defines it,
            // then gets the same "[]" and tag-stripping handling.
            string report = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(report))
            {
                return "[]";
            }

            return report
                .Replace("<A>", "", StringComparison.InvariantCulture)
                .Replace("</A>", "", StringComparison.InvariantCulture);
        }

        public string GetHomeLocations(int profileId, Guid userId)
        {
            var command = _database.StoredProcedures["fd_GetProfileHomeLocations"];

            // Unlike the other methods, these parameters are added without an explicit SqlDbType.
            command.Parameters.Add("profileId", profileId);
            command.Parameters.Add("userId", userId);

            string homeLocationsJson = command.ExecuteScalar<string>();

            // Only the empty case is handled here: no <A> tags are stripped from this result.
            return string.IsNullOrWhiteSpace(homeLocationsJson) ? "[]" : homeLocationsJson;
        }

        #endregion
    }

}
