/*
 * Nested query classes that each fill a caller-supplied SqlCommand with a stored procedure name
 * and typed parameters, run it, and keep the result in a field. Callers set the input fields on an
 * instance, pass a ready command to its method, await it, then read the output field. Most queries
 * keep the first column of the first row returned, while the saved-session query reads an nvarchar
 * output parameter instead. When no row comes back, the output field keeps whatever value it held
 * before the call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary> Provides data needed for the live view functionality from the database </summary>
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        private sealed partial class SavedSessionDeviceSnapshotsQuery
        {
            /// <summary>
            /// Reads the snapshot text through an output parameter rather than a result set, so the
            /// value can be read only after ExecuteNonQueryAsync has completed.
            /// </summary>
            internal async Task GetSavedSessionDeviceSnapshots(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedDeviceBulkData";

                // Parameters are appended, so each call needs a command with no parameters yet;
                // calling twice with the same command would add @savId a second time.
                command.Parameters.Add(
                  new SqlParameter("@savId", sessionId) { SqlDbType = System.Data.SqlDbType.Int });
                // Size -1 makes the output nvarchar(max), so long snapshot text is not cut to a
                // fixed length.
                var outputParameter
                    = new SqlParameter("@deviceBulkData", System.Data.SqlDbType.NVarChar) { Direction = System.Data.ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(outputParameter);
                await command.ExecuteNonQueryAsync();
                // A DBNull output value becomes null through the as cast rather than throwing.
                savedSessionDeviceSnapshots = outputParameter.Value as string;
            }
        }

        private sealed class FilterInfoQuery
        {
            public Guid userId;
            public int osId;
            public int? mcId;
            public string filterInfo;

            /// <summary>
            /// osId is sent as tinyint and mcId as smallint, so their values must fit those SQL
            /// ranges, for example 0 to 255 for osId.
            /// </summary>
            internal async Task GetFilterInfo(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetFilterInfo";

                command.Parameters.Add(
                  new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                command.Parameters.Add(
                  new SqlParameter("@osId", osId) { SqlDbType = System.Data.SqlDbType.TinyInt });
                command.Parameters.Add(
                  new SqlParameter("@mcId", mcId) { SqlDbType = System.Data.SqlDbType.SmallInt });

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync() && reader.HasRows)
                    {
                        // A NULL or non-text first column yields null here instead of throwing, so
                        // callers must treat null filterInfo as no result.
                        filterInfo = reader[0] as string;
                    }
                }
            }
        }

        private sealed class DeviceTargetInfoQuery
        {
            public string filterInfo;

            /// <summary>
            /// Runs the procedure with no parameters at all; only the first column of the first
            /// returned row is kept.
            /// </summary>
            internal async Task GetDeviceTargetInfo(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceTargetInfo";

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync() && reader.HasRows)
                    {
                        filterInfo = reader[0] as string;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the landanix id for one device id.
        /// </summary>
        private sealed class LandanixInfoQuery
        {
            public string deviceId;
            public int landanixId;

            internal async Task GetLandanixInfo(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetLandanix";

                command.Parameters.Add(
                  new SqlParameter("@McDeviceId", deviceId) { SqlDbType = System.Data.SqlDbType.VarChar });

                using (var reader = await command.ExecuteReaderAsync())
                {
                    // When there is no row or the value is NULL, landanixId keeps its earlier value,
                    // which is 0 for a new instance.
                    if (await reader.ReadAsync() && reader.HasRows && reader[0] != DBNull.Value)
                    {
                        // Unboxing with (short) requires the column to arrive as smallint; any
                        // other SQL type throws InvalidCastException. A value such as 42 is then
                        // widened to the int field.
                        landanixId = (short)reader[0];
                    }
                }
            }
        }

        private sealed class DefaultTopicQuery
        {
            public string topicList;

            internal async Task GetDefaultTopic(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "conf_GetDefaultBundleData";

                // The bundle type id is fixed here, so every call asks the procedure for the same
                // kind of default data regardless of instance state.
                command.Parameters.Add(
                    new SqlParameter("@bundleTypeId", 11) { SqlDbType = System.Data.SqlDbType.Int });

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync() && reader.HasRows)
                    {
                        topicList = reader[0] as string;
                    }
                }
            }
        }

        private sealed class BundlesQuery
        {
            public Guid userId;
            public int typeId;
            public string bundles;

            internal async Task GetBundles(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "conf_GetBundlesV2";

                command.Parameters.Add(
                  new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                command.Parameters.Add(
                  new SqlParameter("@profileTypeId", typeId) { SqlDbType = System.Data.SqlDbType.TinyInt });

                using (var reader = await command.ExecuteReaderAsync())
                {
                    // Unlike the other reader queries this checks only ReadAsync, which already
                    // returns false when no row exists.
                    if (await reader.ReadAsync())
                    {
                        bundles = reader[0] as string;
                    }
                }
            }
        }

        private sealed partial class BundleQuery
        {
            public Guid userId;
            public int typeId;
            public int? bId;
            public string bundle;

            internal async Task GetBundle(SqlCommand command)
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "conf_GetBundlesV2";
                command.Parameters.Add(
                  new SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                command.Parameters.Add(
                   new SqlParameter("@profileTypeId", typeId) { SqlDbType = System.Data.SqlDbType.TinyInt });
                command.Parameters.Add(
                    new SqlParameter("@profileId", bId) { SqlDbType = System.Data.SqlDbType.Int });

                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        // Only the first column of the first row is kept; any further rows the
                        // procedure returns are ignored.
                        bundle = reader[0] as string;
                    }
                }
            }
        }
    }
}
