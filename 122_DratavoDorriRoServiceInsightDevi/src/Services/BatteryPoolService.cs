/*
 * Wraps stored procedures of the insight database for battery pools, shifts, decommissioning,
 * battery imports and the capacity, cycle, temperature and discharge-rate settings. Most readers
 * take one string scalar from a procedure, strip the "<A>" wrapper tags and hand the rest on as
 * JSON, falling back to "{}" or "[]" when the result is blank. Writers pass a payload or ids as
 * parameters and return nothing or a scalar. Uploaded CSV data takes one of two paths. One path
 * parses the file row by row into a single id list for one procedure call. The other bulk-copies
 * the file into a staging table under a process-wide lock, then runs a processing procedure.
 */
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using OoMs = Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using OoRc = Dratavo.DorriRo.Framework.Core.Configuration;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class BatteryPoolService
{
    private readonly Dratavo.Data.SqlClient.IDatabase _database;
    /// <summary>
    /// Read from configuration under the InsightDwDatabaseConnection name; only the bulk copy uses
    /// it, and it opens its own connection.
    /// </summary>
    private readonly string _connectionString;
    /// <summary>
    /// Static, so imports are serialized across every instance in the process, not just within one
    /// instance.
    /// </summary>
    private static readonly SemaphoreSlim _importLock = new SemaphoreSlim(1, 1);

    public BatteryPoolService(Dratavo.Data.SqlClient.IDatabase database, OoRc.IConfigurationManager configurationManager)
    {
        _database = database;
        _connectionString = configurationManager.GetConnectionString("InsightDwDatabaseConnection");
    }

    /// <summary>
    /// The payload goes to the procedure unchanged, and the procedure's scalar comes back as a
    /// short.
    /// </summary>
    public short SetBatteryPoolOrder(string poolOrderPayload)
    {
        var cmd = _database.StoredProcedures["conf_SetSbPoolOrder"];
        cmd.Parameters.Add("config", poolOrderPayload);
        return cmd.ExecuteScalar<short>();
    }

    public string GetLatestBatteriesForDevice(string McDeviceId, int topN = 5)
    {
        var cmd = _database.StoredProcedures["sb_GetLatestBatteries"];
        cmd.Parameters.Add("McDeviceId", McDeviceId);
        cmd.Parameters.Add("topN", topN);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "{}";
        // Removing "<A>[" and "]</A>" unwraps a one-element array such as <A>[{...}]</A> into the
        // bare object, which is why the blank fallback is "{}".
        return res.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetLatestDevicesForBattery(int batteryId, int topN = 5)
    {
        var cmd = _database.StoredProcedures["sb_GetLatestDevices"];
        cmd.Parameters.Add("batteryId", batteryId);
        cmd.Parameters.Add("topN", topN);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "{}";
        return res.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetBatteryInfo(int batteryId)
    {
        var cmd = _database.StoredProcedures["sbs_GetBatteryInfo"];
        cmd.Parameters.Add("batteryId", batteryId);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "{}";
        return res.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetShifts()
    {
        var cmd = _database.StoredProcedures["conf_GetShifts"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        // Only the tags are removed here, so the array brackets stay and the blank fallback is
        // "[]".
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public int AddShift(string shiftPayload)
    {
        var cmd = _database.StoredProcedures["conf_SetShift"];
        cmd.Parameters.Add("shiftData", shiftPayload);
        return cmd.ExecuteScalar<short>();
    }

    public int DeleteShiftById(int id)
    {
        var cmd = _database.StoredProcedures["conf_DeleteShift"];
        cmd.Parameters.Add("shiftId", id);
        // Any nonzero count, positive or negative, becomes 1 and zero stays 0, so 3 rows gives 1
        // and -1 also gives 1.
        return Math.Sign(Math.Abs(cmd.ExecuteNonQuery()));
    }

    public void SetDecommisionStatus(OoMs.SbDecomission body)
    {
        // Status 2 deletes rows instead of storing a status, and the page picks the procedure;
        // with status 2 and any other page value, nothing runs.
        if (body.Status == 2)
        {
            if (body.SbPage == "decommission")
            {
                var d_cmd = _database.StoredProcedures["sb_DeleteDecommissioned"];
                d_cmd.Parameters.Add("batteryIdList", body.BatteryIdList);
                d_cmd.ExecuteNonQuery();
            }
            
            if (body.SbPage == "neverused")
            {
                var d_cmd = _database.StoredProcedures["sb_DeleteUnused"];
                d_cmd.Parameters.Add("mfgBatteryIdList", body.BatteryIdList);
                d_cmd.ExecuteNonQuery();
            }
        }
        else
        {
            var cmd = _database.StoredProcedures["sb_SetDecommissionStatus"];
            cmd.Parameters.Add("batteryIdList", body.BatteryIdList);
            cmd.Parameters.Add("status", body.Status);
            cmd.ExecuteNonQuery();
        }
    }

    public (int TotalRecords, int DecommissionSuccess) DecommissionCsv(IFormFile file)
    {
        if (file == null)
        {
            throw new ArgumentNullException(nameof(file));
        }
        
        var batteryIds = new List<string>();
        // TextFieldParser keeps quoted fields that contain commas together; the using disposes it
        // along with the reader it wraps.
        using var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new StreamReader(file.OpenReadStream()));

        parser.SetDelimiters(new string[] { "," });
        parser.TrimWhiteSpace = true;
        parser.HasFieldsEnclosedInQuotes = true;

        int totalRecords = 0;
        // Stays false until a row passes IsHeaderValid, and every row up to and including that one
        // is discarded; if no row passes, no ids are collected and the procedure receives an empty
        // string.
        var isFirstRow = false;

        while (!parser.EndOfData)
        {
            string[] fields = parser.ReadFields();

            if (!isFirstRow)
            {
                isFirstRow = IsHeaderValid(fields);
                continue;
            }

            var partNo = fields[0];
            var serialNo = fields[1];
            var manufacturerDate = fields[2];

            var isSerialNoEmpty = string.IsNullOrWhiteSpace(serialNo);
            var isPartNoEmpty = string.IsNullOrWhiteSpace(partNo);
            var isManufacturerDateEmpty = string.IsNullOrWhiteSpace(manufacturerDate);

            if (isPartNoEmpty && isSerialNoEmpty && isManufacturerDateEmpty)
            {
                continue;
            }

            // Counts every row with at least one field filled, even a row that yields no id.
            totalRecords++;
            if (!isSerialNoEmpty)
            {
                batteryIds.Add(serialNo);
            }

            // With all three fields present, a composite key is added after the serial, so part
            // "P1", serial "S9" and date "3/7/2021" add "S9" and "S9P12021-03-07". A date not in
            // M/d/yyyy form throws, the error is swallowed, and only the serial remains.
            if (!isManufacturerDateEmpty && !isPartNoEmpty && !isSerialNoEmpty)
            {
                try
                {
                    var mDate = DateTime.ParseExact(manufacturerDate, "M/d/yyyy", CultureInfo.InvariantCulture);
                    var manufacturerDateString = mDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    batteryIds.Add($"{serialNo}{partNo}{manufacturerDateString}");    
                }
                catch { }
            }
        }

        var command = _database.StoredProcedures["sb_DecommissionCsv"];
        // All ids travel as one comma-joined string, and the procedure's integer result is
        // returned as the success count next to the row total.
        command.Parameters.Add("batteryIds", string.Join(',', batteryIds));
        var success = command.ExecuteScalar<int>();
        return (totalRecords, success);
    }

    /// <summary>
    /// Matches the first two headers exactly and the third by prefix, all ignoring case, so
    /// "ManufacturerDate (M/d/yyyy)" passes; a row with fewer than three fields fails.
    /// </summary>
    private static bool IsHeaderValid(string[] fields)
    {
        if (fields.Length < 3)
        {
            return false;
        }

        return fields[0].Equals("partno", StringComparison.OrdinalIgnoreCase) &&
               fields[1].Equals("serial#", StringComparison.OrdinalIgnoreCase) &&
               fields[2].StartsWith("manufacturerdate", StringComparison.OrdinalIgnoreCase);
    }

    public async Task<string> BulkInsertCsvAsync(Stream fileStream, int poolId, string userId)
    {
        // The staging table is shared, so it is emptied before each import, and imports run one
        // at a time so that their rows do not mix.
        await _importLock.WaitAsync();
        try
        {
            var truncateTempTable = "truncate table sb_NewBatterySrc";
            // Runs through the database abstraction, while the copy below opens a separate
            // connection from the connection string.
            _ = _database.CreateCommand(truncateTempTable).ExecuteNonQuery();

            using var reader = new StreamReader(fileStream);
            using var csv = new CsvHelper.CsvReader(reader, CultureInfo.InvariantCulture);
            // CsvDataReader presents the parsed CSV rows as a data reader; with no column mappings
            // set, SqlBulkCopy matches them to the staging table columns by position.
            using var dr = new CsvHelper.CsvDataReader(csv);
            using var bulkCopy = new SqlBulkCopy(_connectionString);
            bulkCopy.DestinationTableName = "sb_NewBatterySrc";
            // Sends rows in batches of 5000, and each copy operation gets 60 seconds before it
            // times out.
            bulkCopy.BatchSize = 5000;
            bulkCopy.BulkCopyTimeout = 60;
            await bulkCopy.WriteToServerAsync(dr);

            var command = _database.StoredProcedures["xds_ProcessBatteryImport"];
            command.Parameters.Add("poolId", poolId);

            // When no user id is given, the user parameter is left out entirely.
            if (userId is not null)
                command.Parameters.Add("user", userId);

            return command.ExecuteScalar<string>();
        }
        finally
        {
            // Released in finally, so a failed import does not block later ones.
            _importLock.Release();
        }
    }

    public string GetSbCapacityConfig()
    {
        var cmd = _database.StoredProcedures["xds_GetSbCapacity"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbCapacityConfig(string configPayload)
    {
        var cmd = _database.StoredProcedures["xds_SetSbCapacity"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public string GetSbCyclesConfig()
    {
        var cmd = _database.StoredProcedures["xds_GetSbCycles"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbCyclesConfig(string configPayload)
    {
        var cmd = _database.StoredProcedures["xds_SetSbCycles"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public OoMs.TemperatureConfig GetSbTemperatureConfig()
    {
        Dratavo.Data.SqlClient.ICommand cmd = _database.StoredProcedures["xds_GetBatTemperature"];
        var res = new OoMs.TemperatureConfig();
        // Reads key/value rows: a string key in column 0 and a 16-bit value in column 1. Only
        // "tempCold" and "tempHot" are used; a missing key leaves that property at its default,
        // and a repeated key keeps its last value.
        cmd.ExecuteReader(reader =>
        {
            while (reader.Read())
            {
                var key = reader.GetString(0);
                var value = reader.GetInt16(1);
                if (key == "tempCold")
                {
                    res.TempCold = value;
                }
                else if (key == "tempHot")
                {
                    res.TempHot = value;
                }
            }
        });
        return res;
    }

    public void UpdateSbTemperatureConfig(short tempCold, short tempHot)
    {
        var cmd = _database.StoredProcedures["xds_SetBatTemperature"];
        cmd.Parameters.Add("tempCold", tempCold);
        cmd.Parameters.Add("tempHot", tempHot);
        cmd.ExecuteNonQuery();
    }

    public string GetSbDisRateConfig()
    {
        var cmd = _database.StoredProcedures["xds_GetSbDischargeRate"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbDisRateConfig(string configPayload)
    {
        var cmd = _database.StoredProcedures["xds_SetSbDischargeRate"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public string GetOverriddenRatedCapacity()
    {
        var cmd = _database.StoredProcedures["conf_GetModelOverride"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";

        // Returned without stripping any wrapper tags, unlike most getters here.
        return res;
    }

    public void UpdateRatedCapacity(int modelId, OoMs.CapacityConfig config)
    {
        // Serialized with default System.Text.Json options, so property names follow the model's
        // declarations or its attributes.
        var configPayload = System.Text.Json.JsonSerializer.Serialize(config);
        var cmd = _database.StoredProcedures["conf_SetModelOverride"];
        cmd.Parameters.Add("modelId", modelId);
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public string GetBatteryCapacities()
    {
        var cmd = _database.StoredProcedures["xds_GetBatteryOverride"];
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";

        return res;
    }
    public void UpdateBatteryCapacities(int partId, OoMs.CapacityConfig config, Guid userId)
    {
        var configPayload = System.Text.Json.JsonSerializer.Serialize(config);
        var cmd = _database.StoredProcedures["xds_SetBatteryOverride"];
        cmd.Parameters.Add("partId", partId);
        cmd.Parameters.Add("config", configPayload);
        cmd.Parameters.Add("userId", userId);
        cmd.ExecuteNonQuery();
    }
}
