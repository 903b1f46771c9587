/*
 * Loads the tracer settings from a stored procedure that returns one JSON string, and exposes the
 * latest successful parse as Current. Current starts as a default settings object and is only
 * replaced on a full parse. An empty result or a JSON error is logged and the previous value kept.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public sealed class CommTracerSettingsProvider : ICommTracerSettingsProvider
    {
        private readonly ILog mLogger = LogManager.GetLogger(typeof(CommTracerSettingsProvider));
        private readonly string mSqlConnectionString;

        public DorriroCommTracerSettings Current { get; private set; } = new DorriroCommTracerSettings();

        public CommTracerSettingsProvider(string sqlConnectionString)
        {
            mSqlConnectionString = sqlConnectionString ?? throw new ArgumentNullException(nameof(sqlConnectionString));
        }

        public void Reload()
        {
            using (SqlConnection connection = new SqlConnection(mSqlConnectionString))
            {
                connection.Open();

                using (SqlCommand cmd = new SqlCommand("landanix_GetCommTracerConfig", connection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Per the cast, a non-string scalar would throw, and a database null becomes
                    // null here.
                    string json = (string)cmd.ExecuteScalar();

                    // An empty or whitespace result keeps the previous Current.
                    if (string.IsNullOrWhiteSpace(json) || json == null)
                    {
                        mLogger.Warn("CommTracer config not found");
                        return;
                    }
                    
                    try
                    {
                        JsonNode jsonObj = JsonNode.Parse(json);
                        
                        // The object is built in full before it is assigned, so any failure leaves
                        // Current as it was. Missing enabled keys count as false and map to
                        // NotAllowed; true maps to Allowed, never AllowedOnVerifiedConnections.
                        // Dates are parsed with the invariant culture and then converted to UTC.
                        // Only JsonException is caught, so a failed date parse or cast reaches the
                        // caller.
                        Current = new DorriroCommTracerSettings
                        {
                            ValidFromUtc = DateTime.Parse((string) jsonObj["valid_from"], CultureInfo.InvariantCulture)
                                                   .ToUniversalTime(),
                            ValidToUtc = DateTime.Parse((string) jsonObj["valid_to"], CultureInfo.InvariantCulture)
                                                 .ToUniversalTime(),
                            Passcode = (string) jsonObj["passcode"],
                            LandanixDebugLevel = (bool) (jsonObj["landanix_enabled"] ?? false) ? CommDebugLevel.Allowed : CommDebugLevel.NotAllowed,
                            XdsDebugLevel = (bool) (jsonObj["xds_enabled"] ?? false) ? CommDebugLevel.Allowed : CommDebugLevel.NotAllowed
                        };
                    }
                    catch (JsonException ex)
                    {
                        mLogger.Error("Can't parse the CommTracer settings from DB.", ex);
                    }
                }
            }
        }
    }
}
