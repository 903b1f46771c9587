/*
 * Each nested context class binds its public fields as parameters on a SqlCommand it is handed,
 * runs one stored procedure, and writes what comes back into its own fields. A caller sets the
 * input fields, passes in a command, awaits the Load/Create/Save/Close method, and then reads the
 * output fields. Each method sets CommandType and CommandText and adds its parameters without
 * clearing any already on the command, so each call needs a command with no parameters yet.
 * Results come back in one of two ways: the first column of the result set, or output parameters
 * read after a non-query execution.
 */
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;

/// <inheritdoc />
public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
{
    private sealed partial class MenuInfoContext
    {
        /// <summary>
        /// The return value of ReadAsync is not checked, so reader[0] reads the first column of the
        /// first row. If the procedure returns no row, the indexer throws.
        /// </summary>
        internal async Task LoadMenuInfoAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetMenuInfo";
            command.Parameters.Add(new SqlParameter("@userId", userId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            using (SqlDataReader reader = await command.ExecuteReaderAsync())
            {
                await reader.ReadAsync();
                // A DBNull or non-string value leaves menuInfo null rather than throwing.
                menuInfo = reader[0] as string;
            }
        }
    }

    /// <summary>
    /// Passes hostId to lv_CloseHostSession and reads nothing back.
    /// </summary>
    private sealed class CloseHostSessionContext
    {
        public Guid hostId;

        internal async Task CloseHostSessionAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_CloseHostSession";
            command.Parameters.Add(new SqlParameter("@hostId", hostId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            // Any row count or result set the procedure produces is discarded.
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Sends filter, osId and mcId, and stores the first column of the first returned row in
    /// topics.
    /// </summary>
    private sealed class TopicsContext
    {
        public string filter;

        public int osId;

        public int mcId;

        public string topics;

        internal async Task LoadTopicsAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetTopics";
            // A null filter throws ArgumentNullException here, after CommandText is set but before
            // any parameter is added.
            command.Parameters.Add(new SqlParameter("@filter", filter ?? throw new ArgumentNullException(nameof(filter)))
            {
                SqlDbType = SqlDbType.NVarChar
            });
            // TinyInt holds 0 to 255, so osId and mcId must fit that range even though the fields
            // are int.
            command.Parameters.Add(new SqlParameter("@osId", osId)
            {
                SqlDbType = SqlDbType.TinyInt
            });
            command.Parameters.Add(new SqlParameter("@mcId", mcId)
            {
                SqlDbType = SqlDbType.TinyInt
            });
            using (SqlDataReader reader = await command.ExecuteReaderAsync())
            {
                await reader.ReadAsync();
                topics = reader[0] as string;
            }
        }
    }

    /// <summary>
    /// Looks up a single value for the userId and mcDeviceId pair and stores it as text in result.
    /// </summary>
    private sealed class OfflineDeviceInfoContext
    {
        public Guid userId;

        public string mcDeviceId;

        public string result;

        internal async Task LoadOfflineDeviceInfoAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetOfflineDeviceInfo";
            command.Parameters.Add(new SqlParameter("@userId", userId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            // Size 80 declares the parameter as nvarchar(80).
            command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId)
            {
                SqlDbType = SqlDbType.NVarChar,
                Size = 80
            });
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            await reader.ReadAsync();
            // ToString turns a DBNull value into an empty string, whereas the other contexts use
            // "as string" and get null.
            result = reader[0].ToString();
        }
    }

    private sealed class DeviceDetailsContext
    {
        public Guid userId;

        public string mcDeviceId;

        public string result;

        /// <summary>
        /// Unlike the single-row loaders, this method concatenates the first column of every
        /// returned row.
        /// </summary>
        internal async Task LoadDeviceDetailsAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetDeviceDetails";
            command.Parameters.Add(new SqlParameter("@userId", userId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId)
            {
                SqlDbType = SqlDbType.NVarChar,
                Size = 80
            });
            using (SqlDataReader reader = await command.ExecuteReaderAsync())
            {
                StringBuilder details = new StringBuilder();
                // For example, rows "ab" and "cd" give "abcd". With no rows, result is an empty
                // string, and a DBNull cell appends nothing.
                while (await reader.ReadAsync())
                {
                    details.Append(reader[0]);
                }

                result = details.ToString();
            }
        }
    }

    /// <summary>
    /// Sends the view, host, type, profile, MC id, filter and user, and receives sessionId,
    /// viewConfig, legendInfo and devInfo through output parameters.
    /// </summary>
    private sealed class NewSessionContext
    {
        public int viewId;

        public Guid hostId;

        public int vTyp;

        public int? profileId;

        public int? MCId;

        public string filter;

        public Guid userId;

        public string legendInfo;

        public int sessionId;

        public string viewConfig;

        public string devInfo;

        internal async Task CreateSessionAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_NewSession";
            command.Parameters.Add(new SqlParameter("@viewId", viewId)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@hostId", hostId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            // The local reference is kept so that Value can be read after execution, because
            // output parameters are filled only once ExecuteNonQueryAsync completes.
            SqlParameter idParameter = new SqlParameter("@sessionId", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };
            command.Parameters.Add(idParameter);
            // Size -1 declares the output as nvarchar(max), so a long view configuration is not
            // cut to a fixed length.
            SqlParameter viewParameter = new SqlParameter("@view", SqlDbType.NVarChar)
            {
                Direction = ParameterDirection.Output,
                Size = -1
            };
            command.Parameters.Add(viewParameter);
            command.Parameters.Add(new SqlParameter("@vTypeId", vTyp)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("profileId", profileId)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@mcId", MCId)
            {
                SqlDbType = SqlDbType.Int
            });
            // A null filter is bound to DBNull.Value so that SQL NULL is sent explicitly.
            if (filter != null)
            {
                command.Parameters.Add(new SqlParameter("@filter", filter)
                {
                    SqlDbType = SqlDbType.NVarChar
                });
            }
            else
            {
                command.Parameters.Add(new SqlParameter("@filter", DBNull.Value)
                {
                    SqlDbType = SqlDbType.NVarChar
                });
            }

            command.Parameters.Add(new SqlParameter("@userId", userId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            SqlParameter legendParameter = new SqlParameter("@legend", SqlDbType.NVarChar)
            {
                Direction = ParameterDirection.Output,
                Size = -1
            };
            command.Parameters.Add(legendParameter);
            SqlParameter devInfoParameter = new SqlParameter("@devInfo", SqlDbType.NVarChar)
            {
                Direction = ParameterDirection.Output,
                Size = -1
            };
            command.Parameters.Add(devInfoParameter);
            // All four outputs are read only after this await, because their values are not set
            // until then.
            await command.ExecuteNonQueryAsync();
            legendInfo = legendParameter.Value as string;
            // The direct cast means the procedure must assign @sessionId. If it returns NULL,
            // DBNull cannot be cast to int and this line throws. The string outputs instead become
            // null.
            sessionId = (int)idParameter.Value;
            viewConfig = viewParameter.Value as string;
            devInfo = devInfoParameter.Value as string;
        }
    }

    private sealed partial class SaveFlagsContext
    {
        public string deviceId;

        public string flagLst;

        public int fSumIdxOutput;

        public string fLstOutput;

        public string XDSLstOutput;

        /// <summary>
        /// Sends the device id and flag list, and receives a summary index plus two list strings
        /// through output parameters.
        /// </summary>
        internal async Task SaveFlagsAsync(SqlCommand command)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_SaveFlags";
            command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId)
            {
                SqlDbType = SqlDbType.NVarChar,
                Size = 80
            });
            command.Parameters.Add(new SqlParameter("@flagLst", flagLst)
            {
                SqlDbType = SqlDbType.NVarChar
            });
            // @fSumIdx can come back as NULL, which the check after execution handles.
            SqlParameter fSumIdxParameter = new SqlParameter("@fSumIdx", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };
            command.Parameters.Add(fSumIdxParameter);
            SqlParameter fLstParameter = new SqlParameter("@fLst", SqlDbType.NVarChar)
            {
                Direction = ParameterDirection.Output,
                Size = -1
            };
            command.Parameters.Add(fLstParameter);
            SqlParameter xdsLstParameter = new SqlParameter("@XDSLst", SqlDbType.NVarChar)
            {
                Direction = ParameterDirection.Output,
                Size = -1
            };
            command.Parameters.Add(xdsLstParameter);
            await command.ExecuteNonQueryAsync();
            // When the procedure returns NULL, fSumIdxOutput keeps its previous value, which is 0
            // on a fresh instance, instead of failing on the cast.
            if (fSumIdxParameter.Value != DBNull.Value)
            {
                fSumIdxOutput = (int)fSumIdxParameter.Value;
            }

            // NULL outputs become null strings here, with no exception.
            fLstOutput = fLstParameter.Value as string;
            XDSLstOutput = xdsLstParameter.Value as string;
        }
    }
}
