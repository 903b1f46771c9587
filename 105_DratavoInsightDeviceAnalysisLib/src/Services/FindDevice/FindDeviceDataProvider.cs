/*
 * Runs the find-device feature's stored procedures and turns their results into values and models.
 * The feature covers hunt sessions and their status logs, device and nearby-device locations,
 * session listings, lost and snooze flags, email history and profile reports. Each method looks up
 * a procedure by name on the injected database and adds named, typed parameters. It then runs the
 * command as a scalar, a non-query, a row collection or a reader, and maps any rows into models.
 * The class keeps no state besides the database handle. The session id that CreateHuntSession
 * returns is the key that the log, close, lock, keep-alive and session-data methods take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Data.SqlClient;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    /// <summary>
    /// Internal implementation of IFindDeviceDataProvider; the primary-constructor parameter is
    /// copied into a field so every method reaches the same database.
    /// </summary>
    internal class FindDeviceDataProvider(IDatabase database) : IFindDeviceDataProvider
    {
        /// <summary>
        /// The only state in the class; no method here caches commands or results between calls.
        /// </summary>
        private readonly IDatabase _database = database;

        /// <summary>
        /// Returns the device's id as the procedure reports it, read as a nullable short and
        /// widened to int; when the procedure yields no value the method returns -1 instead, so
        /// callers can test for -1 without handling null.
        /// </summary>
        public int TryGetDeviceLandanixId(string deviceId)
        {
            var command = _database.StoredProcedures["xds_GetLandanix"];
            // Unlike most procedures in this class, this one receives the device id typed as NChar
            // rather than NVarChar.
            command.Parameters.Add("McDeviceId", deviceId, SqlDbType.NChar);

            var landanixDeviceId = command.ExecuteScalar<short?>();

            // Example: a scalar of 42 returns 42, while a null scalar takes the ?? branch and
            // returns -1.
            return landanixDeviceId ?? -1;
        }

        /// <summary>
        /// Opens a hunt session pairing the missing device with the device hunting it and returns
        /// the new session id, or -1 when the procedure produces no scalar.
        /// </summary>
        public int CreateHuntSession(string deviceId, string huntDeviceId)
        {
            var command = _database.StoredProcedures["fd_CreateHuntSession"];
            command.Parameters.Add("mcDeviceId", deviceId, SqlDbType.NVarChar);
            command.Parameters.Add("mcHuntDeviceId", huntDeviceId, SqlDbType.NVarChar);

            int? sessionId = command.ExecuteScalar<int?>();
            if (!sessionId.HasValue)
            {
                return -1;
            }

            return sessionId.Value;
        }

        /// <summary>
        /// Appends one entry to a session's status log; message defaults to an empty string, so the
        /// procedure always receives a value rather than null for that parameter.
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

        /// <summary>
        /// Ends the session identified by sessionId; the method returns nothing, so a caller cannot
        /// tell from it whether a session was affected.
        /// </summary>
        public void CloseHuntSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_CloseHuntSession"];
            command.Parameters.Add("sessionId", sessionId, SqlDbType.Int);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties the status log of one session through its own procedure, separate from closing
        /// the session.
        /// </summary>
        public void ClearHuntStatusLog(int sessionId)
        {
            var command = _database.StoredProcedures["fd_ClearStatusLog"];
            command.Parameters.Add("sessionId", sessionId, SqlDbType.Int);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the procedure's scalar as a string unchanged, with no tag stripping or
        /// empty-result default, unlike the JSON-returning methods further down.
        /// </summary>
        public string HuntDeviceInfo(string mcDeviceId)
        {
            var command = _database.StoredProcedures["fd_GetDeviceData"];
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);

            return command.ExecuteScalar<string>();
        }

        /// <summary>
        /// Finds devices near a point for a user, excluding nothing itself; latitude and longitude
        /// go out as Decimal, while the indoor variant below sends double values as Float. count
        /// caps the rows requested and defaults to 5.
        /// </summary>
        public Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyDevices(Guid userId, string mcDeviceId, decimal latitude, decimal longitude, int radius, int count = 5)
        {
            var command = _database.StoredProcedures["fd_GetNearbyDevices"];
            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);
            command.Parameters.Add("latitude", latitude, SqlDbType.Decimal);
            command.Parameters.Add("longitude", longitude, SqlDbType.Decimal);
            command.Parameters.Add("radius", radius, SqlDbType.Int);
            command.Parameters.Add("count", count, SqlDbType.Int);

            // The row mapper, repeated in the four location methods, treats lastLoc, time and
            // distance as optional and maps DBNull to null. dId, name, group and groupRef are
            // converted unconditionally. time is unboxed directly to int, so the column must
            // arrive as an int. distance goes through Convert.ToSingle, which accepts any numeric
            // column type, e.g. a decimal 12.5 becomes 12.5f.
            return command.ExecuteCollectionAsync(record => 
            {
                return new NearbyDeviceData
                {
                    DeviceId = record["dId"].ToString()!,
                    Name = record["name"].ToString()!,
                    LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                    DeviceGroup = record["group"].ToString()!,
                    Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                    Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : Convert.ToSingle(record["distance"]),
                    GroupReferenceId = record["groupRef"].ToString()! 
                };
            });
        }

        /// <summary>
        /// Same parameter set and row mapping as GetNearbyDevices, but it calls the indoor
        /// procedure and binds the coordinates as Float from doubles.
        /// </summary>
        public Task<IReadOnlyCollection<NearbyDeviceData>> GetNearbyIndoorDevices(Guid userId, string mcDeviceId, double latitude, double longitude, int radius, int count = 5)
        {
            var command = _database.StoredProcedures["fd_GetNearbyIndoorDevices"];
            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);
            command.Parameters.Add("latitude", latitude, SqlDbType.Float);
            command.Parameters.Add("longitude", longitude, SqlDbType.Float);
            command.Parameters.Add("radius", radius, SqlDbType.Int);
            command.Parameters.Add("count", count, SqlDbType.Int);

            return command.ExecuteCollectionAsync(record =>
            {
                return new NearbyDeviceData
                {
                    DeviceId = record["dId"].ToString()!,
                    Name = record["name"].ToString()!,
                    LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                    DeviceGroup = record["group"].ToString()!,
                    Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                    Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : Convert.ToSingle(record["distance"]),
                    GroupReferenceId = record["groupRef"].ToString()!
                };
            });
        }

        /// <summary>
        /// Shares the command built by CreateGetLocationCommand with the synchronous
        /// GetDeviceLocation, so the two differ only in running asynchronously.
        /// </summary>
        public Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            return CreateGetLocationCommand(userId, deviceIds, latitude, longitude).ExecuteCollectionAsync(record =>
            {
                return new NearbyDeviceData
                {
                    DeviceId = record["dId"].ToString()!,
                    Name = record["name"].ToString()!,
                    LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                    DeviceGroup = record["group"].ToString()!,
                    Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                    Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : Convert.ToSingle(record["distance"]),
                    GroupReferenceId = record["groupRef"].ToString()!
                };
            });
        }

        /// <summary>
        /// Builds its command inline instead of using CreateGetLocationCommand, because it calls
        /// the indoor procedure and binds the optional coordinates as Float rather than Decimal.
        /// </summary>
        public Task<IReadOnlyCollection<NearbyDeviceData>> GetDeviceIndoorLocationAsync(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            // Guid.Empty is turned into a null parameter so the procedure receives no user id
            // rather than an all-zero one; any other Guid is passed as is.
            var userIdParam = userId == Guid.Empty ? (Guid?)null : userId;

            var command = _database.StoredProcedures["fd_GetDeviceIndoorLocation"];
            command.Parameters.Add("userId", userIdParam, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("latitude", latitude, SqlDbType.Float);
            command.Parameters.Add("longitude", longitude, SqlDbType.Float);
            // Device ids travel as one comma-joined string, e.g. ["a1","b2"] becomes "a1,b2", and
            // an empty sequence becomes an empty string.
            command.Parameters.Add("devices", string.Join(',', deviceIds), SqlDbType.NVarChar);

            return command.ExecuteCollectionAsync(record =>
            {
                return new NearbyDeviceData
                {
                    DeviceId = record["dId"].ToString()!,
                    Name = record["name"].ToString()!,
                    LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                    DeviceGroup = record["group"].ToString()!,
                    Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                    Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : Convert.ToSingle(record["distance"]),
                    GroupReferenceId = record["groupRef"].ToString()!
                };
            });
        }

        /// <summary>
        /// Blocking counterpart of GetDeviceLocationAsync, using ExecuteCollection on the same
        /// command and the same row mapping.
        /// </summary>
        public IReadOnlyCollection<NearbyDeviceData> GetDeviceLocation(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            return CreateGetLocationCommand(userId, deviceIds, latitude, longitude).ExecuteCollection(record => 
            {
                return new NearbyDeviceData
                {
                    DeviceId = record["dId"].ToString()!,
                    Name = record["name"].ToString()!,
                    LastLocation = record.IsDBNull(record.GetOrdinal("lastLoc")) ? null : record["lastLoc"].ToString(),
                    DeviceGroup = record["group"].ToString()!,
                    Time = record.IsDBNull(record.GetOrdinal("time")) ? null : (int)record["time"],
                    Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : Convert.ToSingle(record["distance"]),
                    GroupReferenceId = record["groupRef"].ToString()!
                };
            });
        }

        /// <summary>
        /// Builds the shared command for the two non-indoor location lookups. A Guid.Empty user id
        /// becomes null, the optional coordinates are bound as Decimal, and the device ids are
        /// joined with commas before binding.
        /// </summary>
        private ICommand CreateGetLocationCommand(Guid userId, IEnumerable<string> deviceIds, decimal? latitude = null, decimal? longitude = null)
        {
            var userIdParam = userId == Guid.Empty ? (Guid?)null : userId;

            var command = _database.StoredProcedures["fd_GetDeviceLocation"];
            command.Parameters.Add("userId", userIdParam, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("latitude", latitude, SqlDbType.Decimal);
            command.Parameters.Add("longitude", longitude, SqlDbType.Decimal);
            command.Parameters.Add("devices", string.Join(',', deviceIds), SqlDbType.NVarChar);

            return command;
        }

        /// <summary>
        /// Reads the device's coordinate rows with typed getters; unlike the location mappers, none
        /// of these four columns is checked for DBNull before reading.
        /// </summary>
        public async Task<DeviceCoordinate> GetDeviceCoordinate(string mcDeviceId)
        {
            var command = _database.StoredProcedures["fd_GetDeviceCoordinates"];
            command.Parameters.Add("mcDeviceId", mcDeviceId, SqlDbType.NVarChar);

            var coordinates = await command.ExecuteCollectionAsync(record => new DeviceCoordinate(
                record.GetDateTime(record.GetOrdinal("LastUpdated")),
                record.GetDecimal(record.GetOrdinal("Latitude")),
                record.GetDecimal(record.GetOrdinal("Longitude")),
                record.GetString(record.GetOrdinal("McDeviceId"))
            ));

            // Explicitly return the first coordinate or null if none exist
            return coordinates.FirstOrDefault();
        }

        /// <summary>
        /// Lists hunt sessions matching a filter object, optionally narrowed to one device, and
        /// returns them as an array.
        /// </summary>
        public SessionInfo[] GetSessions(object filter, string deviceId = null)
        {
            // The filter is serialized with System.Text.Json, so any object shape is accepted and
            // sent as JSON text; a null filter serializes to the text null.
            var jsonFilter = JsonSerializer.Serialize(filter);
            var command = _database.StoredProcedures["fd_GetSessions"];
            command.Parameters.Add("mcDeviceId", deviceId, SqlDbType.NVarChar);
            command.Parameters.Add("filter", jsonFilter, SqlDbType.NVarChar);
            
            var sessions = command.ExecuteCollection(record =>
            {
                // Every numeric column is read through ToString and int.Parse or float.Parse
                // rather than a cast, so columns of any type whose text parses as a number are
                // accepted. Location, time and distance are the only columns guarded against
                // DBNull. Distance is filled only on the hunter device.
                var session = new SessionInfo
                {
                    SessionId = int.Parse(record["sId"].ToString()),
                    MessingDevice = new ExtendedDeviceInfo
                    {
                        Name = record["missingDevName"].ToString(),
                        GroupPath = record["missingDevGroup"].ToString(),
                        GroupRef = record["missingDevGroupId"].ToString(),
                        McId = record["missingDevId"].ToString(),
                        Location = record.IsDBNull(record.GetOrdinal("missingDevLoc")) ? null : record["missingDevLoc"].ToString(),
                        Time = record.IsDBNull(record.GetOrdinal("missingDevTime")) ? null : int.Parse(record["missingDevTime"].ToString()),
                    },              
                    HunterDevice = new ExtendedDeviceInfo
                    {
                        Name = record["hunterDevName"].ToString(),
                        GroupPath = record["hunterDevGroup"].ToString(),
                        GroupRef = record["hunterDevGroupId"].ToString(),
                        McId = record["hunterDevId"].ToString(),
                        Location = record.IsDBNull(record.GetOrdinal("hunterDevLoc")) ? null : record["hunterDevLoc"].ToString(),
                        Time = record.IsDBNull(record.GetOrdinal("hunterDevTime")) ? null : int.Parse(record["hunterDevTime"].ToString()),
                        Distance = record.IsDBNull(record.GetOrdinal("distance")) ? null : float.Parse(record["distance"].ToString())
                    },
                    Locked = int.Parse(record["locked"].ToString()),
                    StartTime = int.Parse(record["startTime"].ToString())
                };

                return session;
            });

            return sessions.ToArray();
        }

        /// <summary>
        /// Returns the procedure's integer scalar for the lock request unchanged; what the value
        /// means is decided by the procedure.
        /// </summary>
        public int LockSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_LockSession"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);

            return command.ExecuteScalar<int>();
        }

        /// <summary>
        /// Counterpart of LockSession for the same sId parameter; it returns nothing.
        /// </summary>
        public void UnlockSession(int sessionId)
        {
            var command = _database.StoredProcedures["fd_UnlockSession"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Sends a keep-alive for one session, passing only its id.
        /// </summary>
        public void SessionKeepAlive(int sessionId)
        {
            var command = _database.StoredProcedures["fd_SessionKeepAlive"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Combines two procedure calls for one session: first its log entries, then the ids of the
        /// missing and hunting devices.
        /// </summary>
        public SessionData GetSessionData(int sessionId)
        {
            var command = _database.StoredProcedures["fd_GetSessionLog"];
            command.Parameters.Add("sId", sessionId, SqlDbType.Int);

            // msg falls back to an empty string, and time is parsed from its text form, so a
            // non-numeric time would make int.Parse throw.
            var sessionLog = command.ExecuteCollection(record => new SessionLog
            {
                MessageType = record["msgType"].ToString()!,
                Source = record["source"].ToString()!,
                Message = record["msg"]?.ToString() ?? string.Empty,
                Time = int.Parse(record["time"].ToString()!)
            });

            var deviceIdCommand = _database.StoredProcedures["fd_GetSessionInfo"];
            deviceIdCommand.Parameters.Add("sId", sessionId, SqlDbType.Int);

            // Reads only the first row; with no row the reader callback returns null. The result
            // then carries null device ids but still holds whatever log entries were found.
            var deviceIdInfo = deviceIdCommand.ExecuteReader(reader =>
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

            return new SessionData
            {
                DeviceId = deviceIdInfo?.DeviceId,
                HuntDeviceId = deviceIdInfo?.HuntDeviceId,
                Messages = sessionLog.ToArray()
            };
        }

        /// <summary>
        /// Resolves a device id to an instance number read as a byte scalar and widened to int, so
        /// results range from 0 to 255.
        /// </summary>
        public int GetMcInstance(string deviceId)
        {
            var command = _database.StoredProcedures["fd_GetMcIdFromDeviceId"];
            command.Parameters.Add("dId", deviceId, SqlDbType.NVarChar);

            int mcInstanceId = command.ExecuteScalar<byte>();

            return mcInstanceId;      
        }

        /// <summary>
        /// Overload keyed by profile id; the int is bound with type NVarChar and the result is read
        /// as a byte, as in the device-id overload.
        /// </summary>
        public int GetMcInstance(int profileId)
        {
            var command = _database.StoredProcedures["fd_GetMcIdFromProfileId"];
            command.Parameters.Add("profileId", profileId, SqlDbType.NVarChar);

            int mcInstanceId = command.ExecuteScalar<byte>();

            return mcInstanceId;
        }
        /// <summary>
        /// cId must be a Guid string, since Guid.Parse throws on anything else. It is first
        /// resolved to an instance number, which then keys a second procedure for the custom
        /// attributes.
        /// </summary>
        public string GetCustomAttributes(string cId)
        {
            var command = _database.StoredProcedures["fd_GetMcIdFromCid"];
            command.Parameters.Add("cId", Guid.Parse(cId), SqlDbType.UniqueIdentifier);

            int mcInstanceId = command.ExecuteScalar<byte>();

            var customAttributesCommand = _database.StoredProcedures["conf_getCustomAttributes"];
            customAttributesCommand.Parameters.Add("mcInstanceId", mcInstanceId, SqlDbType.SmallInt);

            var customAttributes = customAttributesCommand.ExecuteScalar<string>();
            // Removes every <A> and </A> tag from the returned text and returns the rest, e.g.
            // "<A>[1]</A>" gives "[1]"; a null, empty or whitespace result becomes "[]".
            // GetEmailHistory and GetProfileReport use the same rule.
            return !string.IsNullOrWhiteSpace(customAttributes)
                ? customAttributes.Replace("<A>", "", StringComparison.InvariantCulture)
                    .Replace("</A>", "", StringComparison.InvariantCulture)
                : "[]";
        }

        /// <summary>
        /// Returns the procedure's string result directly. userId and mcId may be null, and
        /// showOffline is bound as a Bit.
        /// </summary>
        public string GetDevicesByFilter(Guid? userId, int osId, int? mcId, int showOffline, string selectedFilter)
        {
            var command = _database.StoredProcedures["fd_GetDevicesByFilter"];
            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("osId", osId, SqlDbType.TinyInt);
            command.Parameters.Add("mcId", mcId, SqlDbType.Int);
            command.Parameters.Add("showOffline", showOffline, SqlDbType.Bit);
            // selectedFilter must not be null because Equals is called on it; the literal text
            // "null" is replaced by "{}" and any other value is passed through unchanged.
            command.Parameters.Add("selectedFilter", selectedFilter.Equals("null") ? "{}" : selectedFilter, SqlDbType.NVarChar);
            return command.ExecuteScalar<string>();
        }

        /// <summary>
        /// Returns the integer the procedure reports for the device; its meaning is defined by the
        /// procedure.
        /// </summary>
        public int InHuntSession(string deviceId)
        {
            var command = _database.StoredProcedures["fd_IsDeviceInHunt"];
            command.Parameters.Add("dId", deviceId, SqlDbType.NVarChar);

            return command.ExecuteScalar<int>();
        }

        /// <summary>
        /// Takes the device list as one preformatted string, unlike SnoozeDevice and
        /// UnsnoozeDevice, which join a list themselves; isLost is bound as a Bit.
        /// </summary>
        public void MarkDeviceLostStatus(string devices, int isLost, string message)
        {
            var command = _database.StoredProcedures["fd_SetDeviceLostStatus"];
            command.Parameters.Add("devices", devices, SqlDbType.NVarChar);
            command.Parameters.Add("isLost", isLost, SqlDbType.Bit);
            command.Parameters.Add("message", message, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        public void SnoozeDevice(SnoozeDeviceRequest snoozeInfo)
        {
            var command = _database.StoredProcedures["fd_SnoozeDevice"];
            // EndTime is treated as milliseconds since the Unix epoch and converted to a UTC
            // DateTime, e.g. 60000 becomes one minute past the epoch; a null EndTime sends a null
            // expiry.
            var expiration = snoozeInfo.EndTime == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeMilliseconds((long)snoozeInfo.EndTime).UtcDateTime;
            command.Parameters.Add("devices", string.Join(',', snoozeInfo.DeviceList), SqlDbType.NVarChar);
            command.Parameters.Add("expiresAt", expiration, SqlDbType.DateTime2);
            command.Parameters.Add("reason", snoozeInfo.Reason, SqlDbType.TinyInt);
            command.Parameters.Add("additionalInfo", snoozeInfo.Message, SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Joins the request's device list with commas and passes it as the only parameter.
        /// </summary>
        public void UnsnoozeDevice(UnsnoozeDeviceRequest devices)
        {
            var command = _database.StoredProcedures["fd_UnsnoozeDevice"];
            command.Parameters.Add("devices", string.Join(',', devices.DeviceList), SqlDbType.NVarChar);

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Takes no parameters and applies the same tag stripping and "[]" default as
        /// GetCustomAttributes.
        /// </summary>
        public string GetEmailHistory()
        {
            var command = _database.StoredProcedures["fd_GetEmailHistory"];

            var emailHistory = command.ExecuteScalar<string>();
            return !string.IsNullOrWhiteSpace(emailHistory)
                ? emailHistory.Replace("<A>", "", StringComparison.InvariantCulture)
                    .Replace("</A>", "", StringComparison.InvariantCulture)
                : "[]";
        }
        
        /// <summary>
        /// The riskType enum is passed as the enum value with an Int type, and sentAt is bound as
        /// DateTime2.
        /// </summary>
        public void LogEmailHistory(int profileId, RiskType riskType, DateTime sentAt)
        {
            var command = _database.StoredProcedures["fd_LogEmailHistory"];
            command.Parameters.Add("profileId", profileId, SqlDbType.Int);
            command.Parameters.Add("riskType", riskType, SqlDbType.Int);
            command.Parameters.Add("sentAt", sentAt, SqlDbType.DateTime2);
            command.ExecuteNonQuery();  
        }

        /// <summary>
        /// Sends the profile and the previous report time, then cleans the result with the same tag
        /// stripping and "[]" default.
        /// </summary>
        public string GetProfileReport(int profileId, DateTime lastReportTime)
        {
            var command = _database.StoredProcedures["fd_GenerateProfileReport"];
            command.Parameters.Add("profileId", profileId, SqlDbType.Int);
            command.Parameters.Add("lastReportTimestamp", lastReportTime, SqlDbType.DateTime2);

            var profileReport = command.ExecuteScalar<string>();

            return !string.IsNullOrWhiteSpace(profileReport)
                ? profileReport.Replace("<A>", "", StringComparison.InvariantCulture)
                    .Replace("</A>", "", StringComparison.InvariantCulture)
                : "[]";
        }
        
        /// <summary>
        /// Binds both parameters without an explicit SqlDbType. A blank result becomes "[]", and
        /// any other text is returned without tag stripping.
        /// </summary>
        public string GetHomeLocations(int profileId, Guid userId)
        {
            var command = _database.StoredProcedures["fd_GetProfileHomeLocations"];
            command.Parameters.Add("profileId", profileId);
            command.Parameters.Add("userId", userId);

            var homeLocations = command.ExecuteScalar<string>();
            return string.IsNullOrWhiteSpace(homeLocations) ? "[]" : homeLocations;
        }
    }
}
