/*
 * Wraps stored procedures for battery pools, shifts and battery threshold configuration. Most
 * methods return the procedure's JSON string with its <A> wrapper removed, or a default literal
 * when the result is blank. The CSV import is the one multi-step path: it writes the upload to a
 * folder named by the database, bulk-loads it into a staging table and calls the import procedure,
 * all under a process-wide lock. The temperature configuration is read row by row into a typed
 * model instead of as a string.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Dratavo.Data.SqlClient;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class BatteryPoolService
{
    private readonly IDatabase _db;
    /// <summary>
    /// The lock is static, so every BatteryPoolService instance in the process shares it. This
    /// matters because each import reuses the same staging table.
    /// </summary>
    private static readonly object _importLock = new object();
    public BatteryPoolService(IDatabase database)
    {
        _db = database;
    }

    public short SetBatteryPoolOrder(string poolOrderPayload)
    {
        var cmd = _db.StoredProcedures["conf_SetSbPoolOrder"];
        cmd.Parameters.Add("config", poolOrderPayload);
        return cmd.ExecuteScalar<short>();
    }

    public string GetLatestBatteriesForDevice(string McDeviceId, int topN = 5)
    {
        var cmd = _db.StoredProcedures["sb_GetLatestBatteries"];
        cmd.Parameters.Add("McDeviceId", McDeviceId);
        cmd.Parameters.Add("topN", topN);
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "{}";
        }
        // Removing "<A>[" and "]</A>" also drops the outer array brackets, so "<A>[{...}]</A>"
        // becomes "{...}". That is why the blank default is "{}" rather than "[]".
        return result.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetLatestDevicesForBattery(int batteryId, int topN = 5)
    {
        var cmd = _db.StoredProcedures["sb_GetLatestDevices"];
        cmd.Parameters.Add("batteryId", batteryId);
        cmd.Parameters.Add("topN", topN);
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "{}";
        }
        return result.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetBatteryInfo(int batteryId)
    {
        var cmd = _db.StoredProcedures["sbs_GetBatteryInfo"];
        cmd.Parameters.Add("batteryId", batteryId);
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "{}";
        }
        return result.Replace("<A>[", "").Replace("]</A>", "");
    }

    public string GetShifts()
    {
        var cmd = _db.StoredProcedures["conf_GetShifts"];
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return result.Replace("<A>", "").Replace("</A>", "");
    }

    public int AddShift(string shiftPayload)
    {
        var cmd = _db.StoredProcedures["conf_SetShift"];
        cmd.Parameters.Add("shiftData", shiftPayload);
        // The procedure's scalar is read as a short and widened to int for the return value.
        return cmd.ExecuteScalar<short>();
    }

    public int DeleteShiftById(int id)
    {
        var cmd = _db.StoredProcedures["conf_DeleteShift"];
        cmd.Parameters.Add("shiftId", id);
        // Collapses the reported row count to 0 or 1: 3 rows gives 1, 0 gives 0, and -1 gives 1
        // because of Math.Abs.
        return Math.Sign(Math.Abs(cmd.ExecuteNonQuery()));
    }

    public void SetDecommisionStatus(Models.SbDecomission body)
    {
        // Status 2 deletes the listed batteries, choosing the procedure by SbPage; any other
        // SbPage value with status 2 runs nothing. Every other status is written as-is by
        // sb_SetDecommissionStatus.
        if (body.Status == 2)
        {
            // for Decommission page
            if (body.SbPage == "decommission")
            {
                var cmd = _db.StoredProcedures["sb_DeleteDecommissioned"];
                cmd.Parameters.Add("batteryIdList", body.BatteryIdList);
                cmd.ExecuteNonQuery();
            }

            // For Never Used page
            if (body.SbPage == "neverused")
            {
                var cmd = _db.StoredProcedures["sb_DeleteUnused"];
                cmd.Parameters.Add("mfgBatteryIdList", body.BatteryIdList);
                cmd.ExecuteNonQuery();
            }

        }
        else
        {
            var cmd = _db.StoredProcedures["sb_SetDecommissionStatus"];
            cmd.Parameters.Add("batteryIdList", body.BatteryIdList);
            cmd.Parameters.Add("status", body.Status);
            cmd.ExecuteNonQuery();
        }
    }

    public string InsertCsvDataIntoTable(byte[] buffer, int poolId, string userId)
    {
        // The folder comes from the database via GetCsvFileLocation and is concatenated directly,
        // so the stored path must end with a separator. BULK INSERT reads the file from the SQL
        // Server side, so the path must be reachable from there as well.
        var xdsCSVFileLocation = GetCsvFileLocation() + @"smartbattery\";

        if (!Directory.Exists(xdsCSVFileLocation))
        {
            Directory.CreateDirectory(xdsCSVFileLocation);
        }

        // A new GUID per upload keeps concurrent uploads from writing to the same file.
        var fileName = xdsCSVFileLocation + Convert.ToString(Guid.NewGuid()) + ".csv";

        try
        {
            using (var fileStream = File.Create(fileName))
            {
                fileStream.Write(buffer, 0, buffer.Length);
            }

            // The truncate, bulk insert and processing must run as one uninterrupted sequence.
            // Otherwise a second import could clear sb_NewBatterySrc, or add rows to it, while the
            // first import is being processed.
            lock (_importLock)
            {
                var truncateTable = "truncate table sb_NewBatterySrc";
                _db.CreateCommand(truncateTable).ExecuteNonQuery();

                // Single quotes in the path are doubled so it fits in the T-SQL string literal;
                // FIRSTROW=2 skips the CSV header line.
                var bulkInsertQuery = "BULK INSERT sb_NewBatterySrc FROM '" + fileName.Replace("'", "''") + "' WITH ( FIELDTERMINATOR =',', FIRSTROW=2);";
                _db.CreateCommand(bulkInsertQuery).ExecuteNonQuery();

                var cmdInsert = _db.StoredProcedures["xds_ProcessBatteryImport"];
                cmdInsert.Parameters.Add("poolId", poolId);
                // The user parameter is only added when a user id is given.
                if (userId != null) cmdInsert.Parameters.Add("user", userId);
                return cmdInsert.ExecuteScalar<string>();
            }
        }
        finally
        {
            // Runs whether the import succeeds or throws, so the uploaded file is removed in both
            // cases.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }
    }

    public string GetCsvFileLocation()
    {
    
        var cmd = _db.StoredProcedures["xds_GetServerPath"];
        var result = cmd.ExecuteScalar<string>();

        return result;
    }

    public string GetSbCapacityConfig()
    {
        var cmd = _db.StoredProcedures["xds_GetSbCapacity"];
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return result.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbCapacityConfig(string configPayload)
    {
        var cmd = _db.StoredProcedures["xds_SetSbCapacity"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public string GetSbCyclesConfig()
    {
        var cmd = _db.StoredProcedures["xds_GetSbCycles"];
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return result.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbCyclesConfig(string configPayload)
    {
        var cmd = _db.StoredProcedures["xds_SetSbCycles"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public Models.TemperatureConfig GetSbTemperatureConfig()
    {
        var cmd = _db.StoredProcedures["xds_GetBatTemperature"];
        Models.TemperatureConfig result= new Models.TemperatureConfig();

        // Each row holds a key in column 0 and a smallint value in column 1. Only tempCold and
        // tempHot are used and other keys are ignored. A repeated key keeps its last value, and a
        // missing key leaves that property as the new TemperatureConfig set it.
        cmd.ExecuteReader(reader =>
        {
            while (reader.Read())
            {
                string key = reader.GetString(0); 
                short value = reader.GetInt16(1); 

                if (key == "tempCold")
                {
                    result.TempCold = value;
                }
                else if(key == "tempHot")
                {
                    result.TempHot = value;
                }
            }
        });

        return result;
    }

    public void UpdateSbTemperatureConfig(short tempCold,short tempHot)
    {
        var cmd = _db.StoredProcedures["xds_SetBatTemperature"];
        cmd.Parameters.Add("tempCold", tempCold);
        cmd.Parameters.Add("tempHot", tempHot);
        cmd.ExecuteNonQuery();
    }

    public string GetSbDisRateConfig()
    {
        var cmd = _db.StoredProcedures["xds_GetSbDischargeRate"];
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return result.Replace("<A>", "").Replace("</A>", "");
    }

    public void UpdateSbDisRateConfig(string configPayload)
    {
        var cmd = _db.StoredProcedures["xds_SetSbDischargeRate"];
        cmd.Parameters.Add("config", configPayload);
        cmd.ExecuteNonQuery();
    }

    public string GetOverriddenRatedCapacity()
    {
        var cmd = _db.StoredProcedures["conf_GetModelOverride"];
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        // Unlike the other getters here, a non-blank result is returned without removing <A> tags.
        return result;
    }

    public void UpdateRatedCapacity(int modelId, Models.CapacityConfig config)
    {
        // Serialized with default System.Text.Json options, so the JSON uses the CapacityConfig
        // property names as declared.
        var configJson= System.Text.Json.JsonSerializer.Serialize(config);

        var cmd = _db.StoredProcedures["conf_SetModelOverride"];
        cmd.Parameters.Add("modelId", modelId);
        cmd.Parameters.Add("config", configJson);
        cmd.ExecuteNonQuery();
    }
}
