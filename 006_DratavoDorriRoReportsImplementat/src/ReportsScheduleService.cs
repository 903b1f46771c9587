/*
 * Stores and reads report schedules in SQL Server and works out when a recurring schedule runs
 * next. Each data method opens its own SqlConnection from the stored connection string, runs a
 * stored procedure or a parameterized query, and maps rows into ReportSchedule objects, parsing
 * the JSON Definition column with OptionsAddingKeyword. Pending and listed schedules are checked
 * one row at a time through IReportsUtils.HasPermissionsForShareReport before they are returned.
 * When UpdateSchedule is told the schedule is executing, it stamps LastRun and calls
 * CalculateNextRunBasedOnType, which moves the previous run into the schedule's time zone, adds
 * the periodic interval, converts back to UTC and drops runs past the end date. Caught database
 * errors are written out and then rethrown rather than swallowed.
 */
using System.Data;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Reports.Utils;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Implementation;

/// <summary>
/// Holds no connection between calls; the only per-instance state is the connection string and the
/// permission helper, so one instance can serve concurrent calls as long as those two dependencies
/// allow it.
/// </summary>
internal class ReportsScheduleService : IReportsScheduleService
{
    /// <summary>
    /// Used to decide whether a schedule row is returned, based on a user and the row's optional
    /// profile id and profile type.
    /// </summary>
    private readonly IReportsUtils _reportsUtils; 
    
    private static readonly ILog Log = LogManager.GetLogger(typeof(ReportsScheduleService));
    private readonly string _connectionString;
    /// <summary>
    /// Column name for the updater's id; it is read as text and parsed into a Guid.
    /// </summary>
    private const string UpdatedBy = "UpdatedBy";
    /// <summary>
    /// Column name for the creator's display name, which several result sets and stored procedures
    /// return alongside the schedule.
    /// </summary>
    private const string CreatedByName = "CreatedByName";

    /// <summary>
    /// Used only when UpdateSchedule writes Definition: names are written in camelCase, null
    /// properties are still written, and relaxed escaping leaves characters such as &lt; &gt; &amp;
    /// and non-ASCII text unescaped in the stored JSON.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializationOptions =
        new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = false,
            UnknownTypeHandling = JsonUnknownTypeHandling.JsonElement,
            AllowTrailingCommas = true,
            Converters =
            {
                new JsonStringEnumConverter(
                    namingPolicy: JsonNamingPolicy.CamelCase,
                    allowIntegerValues: false)
            }
        };

    /// <summary>
    /// Used for every Definition read: property names must match their camelCase form, numbers may
    /// arrive as strings, and enums must be camelCase strings, because integer enum values are
    /// rejected. WhenWritingNull affects only serialization.
    /// </summary>
    private static readonly JsonSerializerOptions OptionsAddingKeyword =
        new()
        {
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = false,
            UnknownTypeHandling = JsonUnknownTypeHandling.JsonElement,
            AllowTrailingCommas = true,
            Converters =
            {
                new JsonStringEnumConverter(
                    namingPolicy: JsonNamingPolicy.CamelCase,
                    allowIntegerValues: false)
            }
        };

    public ReportsScheduleService(string connectionString, IReportsUtils reportsUtils)
    {
        _connectionString = connectionString;
        _reportsUtils = reportsUtils;
    }
    
    /// <summary>
    /// Fetches the schedules whose run is due at the current UTC time, as decided by the stored
    /// procedure, and keeps only those whose creator passes the share-permission check for the
    /// row's profile.
    /// </summary>
    public async Task<IEnumerable<ReportSchedule>> GetPendingReports()
    {
        var pendingReports = new List<ReportSchedule>();
        await using var con = new SqlConnection(_connectionString);
        
            await con.OpenAsync();

            try
            {
                await using SqlCommand cmd = new SqlCommand("rpts_GetPendingReports", con); 
                cmd.CommandType = CommandType.StoredProcedure;
                // The due cutoff is taken once, in UTC, so every row is judged against the same
                // instant.
                cmd.Parameters.Add(new SqlParameter("@runtime", DateTime.UtcNow)); 

                await using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // Nullable columns fall back as follows: Name and Definition become empty
                    // strings, a missing CreatedOn becomes now, missing dates stay null and
                    // missing user ids become Guid.Empty. A non-null CreatedBy or UpdatedBy that
                    // is not valid Guid text makes Guid.Parse throw, which aborts the whole call.
                    var legacySchedule = new LegacyReportScheduleModel
                    {
                        Id = reader.GetInt32(reader.GetOrdinal("Id")),
                        Name = await reader.IsDBNullAsync(reader.GetOrdinal("Name")) ? string.Empty : reader.GetString(reader.GetOrdinal("Name")),
                        Definition = await reader.IsDBNullAsync(reader.GetOrdinal("Definition")) ? string.Empty : reader.GetString(reader.GetOrdinal("Definition")),
                        ReportId = reader.GetInt32(reader.GetOrdinal("ReportId")),
                        CreatedOn = await reader.IsDBNullAsync(reader.GetOrdinal("CreatedOn")) ?  DateTime.UtcNow : reader.GetDateTime(reader.GetOrdinal("CreatedOn")),
                        UpdatedOn = await reader.IsDBNullAsync(reader.GetOrdinal("UpdatedOn")) ? null : reader.GetDateTime(reader.GetOrdinal("UpdatedOn")),
                        NextRun = await reader.IsDBNullAsync(reader.GetOrdinal("NextRun")) ? null : reader.GetDateTime(reader.GetOrdinal("NextRun")),
                        LastRun = await reader.IsDBNullAsync(reader.GetOrdinal("LastRun")) ? null : reader.GetDateTime(reader.GetOrdinal("LastRun")),
                        CreatedBy = await reader.IsDBNullAsync(reader.GetOrdinal("CreatedBy")) ? Guid.Empty : Guid.Parse(reader.GetString(reader.GetOrdinal("CreatedBy"))),
                        UpdatedBy = await reader.IsDBNullAsync(reader.GetOrdinal(UpdatedBy)) ? Guid.Empty : Guid.Parse(reader.GetString(reader.GetOrdinal(UpdatedBy))),
                    };

                    // Goes through the legacy model so the Definition JSON is parsed in one shared
                    // place.
                    var schedule = ConvertToReportSchedule(legacySchedule);

                    var profileId = await reader.IsDBNullAsync(reader.GetOrdinal("ProfileId")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("ProfileId"));
                    // The integer is cast straight to ProfileType with no range check, so an
                    // unknown id becomes an unnamed enum value.
                    var profileType = !await reader.IsDBNullAsync(reader.GetOrdinal("ProfileTypeId"))
                        ? (ProfileType?)reader.GetInt32(reader.GetOrdinal("ProfileTypeId"))
                        : null;

                    // The permission check uses the schedule's creator, so a due schedule is
                    // dropped when its creator can no longer share reports for that profile.
                    var hasPermission = await _reportsUtils.HasPermissionsForShareReport(schedule.CreatedBy, profileId, profileType);

                    if (hasPermission)
                    {
                        pendingReports.Add(schedule);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        return pendingReports;
    }
 
    /// <summary>
    /// Reads the active schedules of one report with an inline parameterized query. No permission
    /// filter is applied, and CreatedBy, UpdatedBy and UpdatedOn are left unset on the results.
    /// </summary>
    public async Task<IEnumerable<ReportSchedule>> GetReportSchedules(int reportId)
    {
        var schedules = new List<ReportSchedule>();
        await using var con = new SqlConnection(_connectionString);
            await con.OpenAsync();
            DateTime? nullDate = null;

            try
            {
                await using SqlCommand fetchCmd =
                    new SqlCommand(
                        "SELECT * FROM [dbo].[ReportSchedules] WHERE Active = 1 AND ReportId = @ReportId",
                        con);
                fetchCmd.Parameters.AddWithValue("@ReportId", reportId);
                await using var reader = await fetchCmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    var definition = await reader.IsDBNullAsync(reader.GetOrdinal("Definition"))
                        ? string.Empty
                        : reader.GetString(reader.GetOrdinal("Definition"));

                    // Parses with the reading options, so a Definition stored with PascalCase
                    // names or integer enum values does not bind or fails to parse.
                    var definitionTyped =
                        JsonSerializer.Deserialize<ReportScheduleDefinition>(definition, OptionsAddingKeyword);

                    var schedule = new ReportSchedule
                    {
                        Id = reader.GetInt32(reader.GetOrdinal("Id")),
                        Name = await reader.IsDBNullAsync(reader.GetOrdinal("Name")) ? string.Empty : reader.GetString(reader.GetOrdinal("Name")),
                        Definition = definitionTyped,
                        ReportId = reader.GetInt32(reader.GetOrdinal("ReportId")),
                        NextRun = await reader.IsDBNullAsync(reader.GetOrdinal("NextRun")) ? nullDate : reader.GetDateTime(reader.GetOrdinal("NextRun")),
                        LastRun = await reader.IsDBNullAsync(reader.GetOrdinal("LastRun")) ? nullDate : reader.GetDateTime(reader.GetOrdinal("LastRun")),
                        CreatedOn = await reader.IsDBNullAsync(reader.GetOrdinal("CreatedOn")) ? DateTime.UtcNow : reader.GetDateTime(reader.GetOrdinal("CreatedOn")),
                    };

                    schedules.Add(schedule);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        return schedules.ToArray();
    }

    /// <summary>
    /// Loads schedules for several reports in one round trip and keeps those that the given user,
    /// not the creator, may share for each row's profile.
    /// </summary>
    public async Task<IEnumerable<ReportSchedule>> GetAllSchedules(int[] reportIds, Guid userId)
    {
       // Builds the table-valued parameter row by row with a single int column named Id. An empty
       // array sends an empty table.
       var reportIdsTable = new DataTable();
       reportIdsTable.Columns.Add("Id", typeof(int));
       foreach (var reportId in reportIds)
       {
            reportIdsTable.Rows.Add(reportId);
       }
        
       var schedules = new List<ReportSchedule>();
       await using var con = new SqlConnection(_connectionString);
       await con.OpenAsync();
       DateTime? nullDate = null;

       try
       {
           await using SqlCommand fetchCmd = new SqlCommand("rpt_FetchAllSchedules", con);
           fetchCmd.CommandType = CommandType.StoredProcedure;
           
           // Structured marks the DataTable as a table-valued parameter; its column layout has to
           // match the table type that the procedure declares.
           var reportIdParam = new SqlParameter("@ReportIds", SqlDbType.Structured)
           {
               Value = reportIdsTable
           };
           
           fetchCmd.Parameters.Add(reportIdParam);
           await using var reader = await fetchCmd.ExecuteReaderAsync();
           while (await reader.ReadAsync())
           {
               var definition = await reader.IsDBNullAsync(reader.GetOrdinal("Definition"))
                   ? string.Empty
                   : reader.GetString(reader.GetOrdinal("Definition"));

               var definitionTyped =
                   JsonSerializer.Deserialize<ReportScheduleDefinition>(definition, OptionsAddingKeyword);

               var schedule = new ReportSchedule
               {
                   Id = reader.GetInt32(reader.GetOrdinal("Id")),
                   Name = await reader.IsDBNullAsync(reader.GetOrdinal("Name"))
                       ? string.Empty
                       : reader.GetString(reader.GetOrdinal("Name")),
                   Definition = definitionTyped,
                   ReportId = reader.GetInt32(reader.GetOrdinal("ReportId")),
                   NextRun = await reader.IsDBNullAsync(reader.GetOrdinal("NextRun"))
                       ? nullDate
                       : reader.GetDateTime(reader.GetOrdinal("NextRun")),
                   LastRun = await reader.IsDBNullAsync(reader.GetOrdinal("LastRun"))
                       ? nullDate
                       : reader.GetDateTime(reader.GetOrdinal("LastRun")),
                   CreatedOn = await reader.IsDBNullAsync(reader.GetOrdinal("CreatedOn"))
                       ? DateTime.UtcNow
                       : reader.GetDateTime(reader.GetOrdinal("CreatedOn")),
                   CreatedByName = reader.GetString(reader.GetOrdinal(CreatedByName))
               };

               var profileId = await reader.IsDBNullAsync(reader.GetOrdinal("ProfileId")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("ProfileId"));
               var profileType = !await reader.IsDBNullAsync(reader.GetOrdinal("ProfileTypeId")) ? (ProfileType?)reader.GetInt32(reader.GetOrdinal("ProfileTypeId")) : null;

               var hasPermission = await _reportsUtils.HasPermissionsForShareReport(userId, profileId, profileType);

               if (hasPermission)
               {
                   schedules.Add(schedule);
               }
           }
       }
       catch (Exception e)
       {
           Console.WriteLine(e);
           throw;
       }

       return schedules.ToArray();
    }

    /// <summary>
    /// Returns the schedule with the given id. If no row comes back, the result is a new
    /// ReportSchedule with default values rather than null; if several rows come back, the last one
    /// wins.
    /// </summary>
    public async Task<ReportSchedule> GetReportScheduleById(int id)
    {
        var schedule = new ReportSchedule();
        await using var con = new SqlConnection(_connectionString);
        await con.OpenAsync();
        try
        {
            await using SqlCommand fetchCmd = new SqlCommand("rpt_FetchReportScheduleById", con);
            fetchCmd.CommandType = CommandType.StoredProcedure;
            
            fetchCmd.Parameters.Add(new SqlParameter("@ReportScheduleId", id)); 
            await using var reader = await fetchCmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Uses the synchronous null-check helpers. The result set must contain a
                // CreatedByName column, because GetOrdinal throws on a missing column.
                var legacySchedule = ReadLegacyReportSchedule(reader);
                
                schedule = ConvertToReportSchedule(
                    legacySchedule);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }

        return schedule;
    }
    
    /// <summary>
    /// Maps the current row without advancing the reader; the caller owns the ReadAsync loop.
    /// </summary>
    private static LegacyReportScheduleModel ReadLegacyReportSchedule(SqlDataReader reader)
    {
        return new LegacyReportScheduleModel
        {
            Id = reader.GetInt32(reader.GetOrdinal("Id")),
            Name = GetStringOrEmpty(reader, "Name"),
            Definition = GetStringOrEmpty(reader, "Definition"),
            ReportId = reader.GetInt32(reader.GetOrdinal("ReportId")),
            NextRun = GetDateTimeOrNull(reader, "NextRun"),
            LastRun = GetDateTimeOrNull(reader, "LastRun"),
            CreatedOn = GetDateTimeOrNull(reader, "CreatedOn") ?? DateTime.UtcNow,
            UpdatedOn = GetDateTimeOrNull(reader, "UpdatedOn"),
            CreatedBy = GetGuidOrDefault(reader, "CreatedBy"),
            UpdatedBy = GetGuidOrDefault(reader, UpdatedBy),
            CreatedByName = GetStringOrEmpty(reader, CreatedByName)
        };
    }

    private static string GetStringOrEmpty(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return reader.IsDBNull(ordinal) ? string.Empty : reader.GetString(ordinal);
    }

    private static DateTime? GetDateTimeOrNull(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return reader.IsDBNull(ordinal) ? null : reader.GetDateTime(ordinal);
    }

    private static Guid GetGuidOrDefault(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        // Only text columns are supported: the value is read with GetString and then parsed, so a
        // uniqueidentifier column or malformed text throws.
        return reader.IsDBNull(ordinal) ? Guid.Empty : Guid.Parse(reader.GetString(ordinal));
    }
    
    /// <summary>
    /// Copies each field one to one and turns the Definition text into a ReportScheduleDefinition
    /// using the reading options.
    /// </summary>
    private static ReportSchedule ConvertToReportSchedule(LegacyReportScheduleModel legacyReportSchedule)
    {
        return new ReportSchedule
        {
            Id = legacyReportSchedule.Id,
            LastRun = legacyReportSchedule.LastRun,
            Name = legacyReportSchedule.Name,
            NextRun = legacyReportSchedule.NextRun,
            ReportId = legacyReportSchedule.ReportId,
            UpdatedBy = legacyReportSchedule.UpdatedBy,
            UpdatedOn = legacyReportSchedule.UpdatedOn,
            CreatedBy = legacyReportSchedule.CreatedBy,
            CreatedOn = legacyReportSchedule.CreatedOn,
            CreatedByName = legacyReportSchedule.CreatedByName,
            Definition = JsonSerializer.Deserialize<ReportScheduleDefinition>(legacyReportSchedule.Definition, OptionsAddingKeyword)
        };
    }

    /// <summary>
    /// Inserts a schedule and returns the same object, now carrying its database Id, the creator's
    /// name and the CreatedOn value set here in UTC.
    /// </summary>
    public async Task<ReportSchedule> CreateSchedule(ReportSchedule schedule, Guid createdBy)
    {
        ArgumentNullException.ThrowIfNull(schedule);

        // CreatedOn is overwritten on the caller's object before the insert, so any value it
        // already had is discarded.
        schedule.CreatedOn = DateTime.UtcNow;
        var firstRun = schedule.NextRun;

        await using var con = new SqlConnection(_connectionString);
        await con.OpenAsync();

        await using var cmd = new SqlCommand("rpt_CreateReportSchedule", con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("Name", schedule.Name);
        cmd.Parameters.AddWithValue("Definition",JsonSerializer.Serialize(schedule.Definition));
        cmd.Parameters.AddWithValue("ReportId", schedule.ReportId);
        cmd.Parameters.AddWithValue("CreatedBy", createdBy);
        cmd.Parameters.AddWithValue("CreatedOn", schedule.CreatedOn);
        // A schedule without NextRun is stored with a NULL first run.
        cmd.Parameters.AddWithValue("NextRun", schedule.NextRun.HasValue  ? firstRun : DBNull.Value);
        try
        {
            await using var reader = await cmd.ExecuteReaderAsync();
            // Only the first returned row is read. If the procedure returns no row, Id and
            // CreatedByName keep whatever values the caller passed in.
            if (await reader.ReadAsync())
            {
                schedule.Id = reader.GetInt32(reader.GetOrdinal("Id"));
                schedule.CreatedByName = reader.GetString(reader.GetOrdinal(CreatedByName));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
        await con.CloseAsync();
        return schedule;
    }

    /// <summary>
    /// Saves changes to a schedule and returns the same instance. A null schedule is returned as
    /// null with no database call.
    /// </summary>
    public async Task<ReportSchedule> UpdateSchedule(ReportSchedule schedule, Guid updatedBy, bool isExecuting)
    {
        if (schedule == null)
        {
            return schedule;
        }

        schedule.UpdatedOn = DateTime.UtcNow;
        
        // The definition is serialized before the run dates change; those dates are separate
        // columns and do not affect the JSON.
        var definition = JsonSerializer.Serialize(schedule.Definition, JsonSerializationOptions);

        if (isExecuting)
        {
            schedule.LastRun = DateTime.UtcNow;
            // The next run advances from the previously planned NextRun rather than from now, so a
            // late execution keeps the original cadence. For example, a schedule every "1" "day"
            // planned for 06:00 and run at 06:20 next runs at 06:00 the following day.
            schedule.NextRun = CalculateNextRunBasedOnType(schedule.Definition, schedule.NextRun);
        }
        
        await using var con = new SqlConnection(_connectionString);
        await con.OpenAsync();

        await using var cmd = new SqlCommand("rpt_UpdateReportSchedule", con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@Id", SqlDbType.Int) { Value = schedule.Id });
        cmd.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 60) { Value = schedule.Name });
        cmd.Parameters.Add(new SqlParameter("@Definition", SqlDbType.NVarChar) { Value = definition });
        cmd.Parameters.Add(new SqlParameter("@ReportId", SqlDbType.Int) { Value = schedule.ReportId });
        cmd.Parameters.Add(new SqlParameter("@NextRun", SqlDbType.DateTime) { Value = (object?)schedule.NextRun ?? DBNull.Value });
        cmd.Parameters.Add(new SqlParameter("@LastRun", SqlDbType.DateTime) { Value = (object?)schedule.LastRun ?? DBNull.Value });
        // The updater's Guid is sent as text, matching how UpdatedBy is parsed back from a string
        // column on read.
        cmd.Parameters.Add(new SqlParameter("@UpdatedBy", SqlDbType.NVarChar, 64) { Value = updatedBy.ToString() });
        cmd.Parameters.Add(new SqlParameter("@UpdatedOn", SqlDbType.DateTime2) { Value = schedule.UpdatedOn });
        
        try
        {
            await using var reader = await cmd.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                // Refreshes the creator's display name from the procedure's first result row, if
                // there is one.
                schedule.CreatedByName = reader.GetString(reader.GetOrdinal(CreatedByName));
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
        return schedule;
    }
    
    /// <summary>
    /// Looks up the report that a schedule belongs to, with its profile, report type and baseline.
    /// It returns null when the schedule matches no row, and the last row when several match.
    /// </summary>
    public async Task<ReportPermissionSegment> GetReportByScheduleId(int scheduleId)
    {
        Log.DebugFormat("Fetch associated report with scheduleId: {0}", scheduleId);
        ReportPermissionSegment? reportPermission = null;
        var con = new SqlConnection(_connectionString);
        try
        {
            await con.OpenAsync();
            var cmd = new SqlCommand("rpt_FetchReportByScheduleId", con);
            try
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("ScheduleId", scheduleId);
                await using var reader = await cmd.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                    reportPermission = new ReportPermissionSegment
                    {
                        ReportId = reader.GetInt32("Id"),
                        ProfileId = await reader.IsDBNullAsync("ProfileId") ? null : reader.GetInt32("ProfileId"),
                        ProfileTypeId = await reader.IsDBNullAsync("ProfileTypeId")
                            ? null
                            : (ProfileType)reader.GetInt32("ProfileTypeId"),
                        ReportType = (ReportType)reader.GetInt32("ReportTypeId"),
                        BaselineId = await reader.IsDBNullAsync("BaselineId") ? null : reader.GetString("BaselineId")
                    };
            }
            finally
            {
                // Nested finally blocks dispose the command and then the connection, even if
                // opening or executing throws; any exception still reaches the caller.
                await cmd.DisposeAsync();
            }
        }
        finally
        {
            await con.DisposeAsync();
        }

        return reportPermission;
    }
    
    /// <summary>
    ///     The date on which the report will be scheduled for next run.
    /// </summary>
    /// <param name="next">Initial date</param>
    /// <returns>Next run value, as a nullable value.</returns>
    public static DateTime? CalculateNextRunBasedOnType(ReportScheduleDefinition options, DateTime? next)
    {
        ArgumentNullException.ThrowIfNull(options);

        // A missing timezone falls back to the server's local zone id. An id that cannot be
        // resolved also ends up as the local zone, inside GetTimeZoneInfo.
        var zone = GetTimeZoneInfo(options.timezone ??  TimeZoneInfo.Local.Id);

        // With no previous NextRun, the frequency start date is the base, so the first calculated
        // run is one interval after startDate.
        var lastExecutionInUserZone = TimeZoneInfo.ConvertTimeFromUtc(next ?? options.frequency.startDate, zone);
        // Matching is case-insensitive: "periodic" and "Periodic" both reach PeriodicNextRun. Any
        // other type, including ONCE, yields null so the schedule stops.
        var scheduleType = options.frequency.type.ToUpperInvariant();
        return scheduleType switch
        {
            "ONCE" => null,
            "WEEKLY" => WarnAndReturnNull(options.subject),
            "PERIODIC" => PeriodicNextRun(options, zone, lastExecutionInUserZone),
            _ => null
        };
    }

    /// <summary>
    /// Weekly schedules get no further runs; the subject is logged so these schedules can be
    /// identified.
    /// </summary>
    private static DateTime? WarnAndReturnNull(string? subject)
    {
        Log.WarnFormat("Deprecated weekly report detected {0}", subject);
        return null;
    }

    private static DateTime? PeriodicNextRun(
        ReportScheduleDefinition options,
        TimeZoneInfo zone,
        DateTime lastExecutionInUserZone
    )
    {
        var result = WeekFreq(options, lastExecutionInUserZone);
        // An unparsable interval leaves result null, which gives null so the schedule stops
        // recurring. The end-date check follows the conversion,
        // so a schedule whose next run lands past endDate gets null and stops recurring.
        if (result is null)
        {
            return null;
        }

        // A local time skipped by a daylight-saving change is converted with the zone's standard offset.
        var local = DateTime.SpecifyKind(result.Value, DateTimeKind.Unspecified);
        // With a standard offset of +01:00, a skipped local time of 02:30 becomes 01:30 UTC.
        var convertedBack = zone.IsInvalidTime(local)
            ? DateTime.SpecifyKind(local - zone.GetUtcOffset(local), DateTimeKind.Utc)
            : TimeZoneInfo.ConvertTimeToUtc(result.Value, zone);
        // The end-date check compares the UTC next run with endDate as stored, and the test is
        // strictly after, so a run exactly at endDate is still scheduled.
        return IsRunEndDateReached(convertedBack, options) ? null : convertedBack;
    }

    /// <summary>
    /// Adds runEvery units to the local last run. For example, runEvery "2" with unit "week" adds
    /// 14 days, and "1" with "month" uses AddMonths, which moves day 31 to the last day of a
    /// shorter month. A non-numeric runEvery or an unknown unit returns null.
    /// </summary>
    private static DateTime? WeekFreq(ReportScheduleDefinition options, DateTime lastExecutionInUserZone)
    {
        const string day = "DAY";
        const string month = "MONTH";
        const string week = "WEEK";
        var unit = options.frequency.runEveryUnit.ToUpperInvariant();

        return unit switch
        {
            day when int.TryParse(options.frequency.runEvery, out var amount) => lastExecutionInUserZone.AddDays(amount),
            month when int.TryParse(options.frequency.runEvery, out var amount) => lastExecutionInUserZone.AddMonths(amount),
            week when int.TryParse(options.frequency.runEvery, out var amount) => lastExecutionInUserZone.AddDays(amount * 7),
            _ => null
        };
    }

    private static bool IsRunEndDateReached(DateTime runEndDate, ReportScheduleDefinition settings) =>
        settings.frequency.endDate.HasValue && runEndDate > settings.frequency.endDate.Value;

    /// <summary>
    /// Resolves a zone by either its system id or its display name, because both are keys of the
    /// lookup. A name that matches neither logs a warning and an error and returns the local zone.
    /// </summary>
    private static TimeZoneInfo GetTimeZoneInfo(string timeZoneId)
    {
        var zone = TimeZoneInfo.Local;
        try
        {
            // The dictionary is rebuilt on every call from the system's zone list, so a lookup
            // costs a full enumeration of zones.
            zone = TimeZoneInfo.GetSystemTimeZones().SelectMany(z => new[]{new KeyValuePair<string, TimeZoneInfo>(z.Id, z),new KeyValuePair<string, TimeZoneInfo>(z.DisplayName, z)}
            ).ToDictionary(x => x.Key, x => x.Value)[timeZoneId];
        }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException or KeyNotFoundException or IndexOutOfRangeException)
        {
            Log.WarnFormat("{0} occurred", e.Message);
            Log.Error("Time Zone Invalid", e);
        }

        return zone;
    }

    /// <summary>
    /// A failure is logged and rethrown to the caller.
    /// </summary>
    public async Task DeleteSchedule(int reportScheduleId)
    {
        try
        {
            await using SqlConnection con = new SqlConnection(_connectionString);
            await con.OpenAsync();

            await using SqlCommand deleteCmd = new SqlCommand("rpt_DeleteReportSchedule", con);
            deleteCmd.CommandType = CommandType.StoredProcedure;
            deleteCmd.Parameters.AddWithValue("ScheduleId", reportScheduleId);
            // The delete goes through a stored procedure; any cascade or soft-delete rule belongs
            // to that procedure.
            await deleteCmd.ExecuteNonQueryAsync();

            await con.CloseAsync();
        }
        catch (Exception e)
        {
            Log.Error("DELETE SCHEDULE failed", e);
            throw;
        }
    }

    /// <summary>
    /// Asks the database whether a name is free, passing the schedule's own id, which the procedure
    /// can use to exclude the schedule being edited.
    /// </summary>
    public async Task<bool> CheckScheduleNameUnique(string scheduleName, int reportScheduleId)
    {
        bool unique;
        try
        {
            await using SqlConnection con = new SqlConnection(_connectionString);
            await con.OpenAsync();

            await using (var cmd = new SqlCommand("rpt_CheckScheduleNameUnique", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("Name", scheduleName);
                cmd.Parameters.AddWithValue("ReportScheduleId", reportScheduleId);
                var result = await cmd.ExecuteScalarAsync();
                // A null or DBNull scalar counts as not unique. Any other value is cast to bool,
                // so the procedure has to return a bit, or the cast throws.
                unique = result != null && result != DBNull.Value && (bool)result;
            }

            await con.CloseAsync();
        }
        catch (Exception e)
        {
            Log.Error("Check Schedule Name Unique failed", e);
            throw;
        }

        return unique;
    }

    /// <summary>
    /// Parses report definition JSON with the same camelCase, string-enum reading options used for
    /// schedule definitions.
    /// </summary>
    private static OIReportDefinition ConvertJsonObjectToReport(string json)
    {
        return JsonSerializer.Deserialize<OIReportDefinition>(json, OptionsAddingKeyword);
    }
}
