/*
 * Wraps the support-request stored procedures behind async methods. Each method that reaches the
 * database opens its own SqlConnection from the stored connection string, builds a
 * stored-procedure command with scalar or table-valued parameters, executes it, and disposes
 * everything before returning. Rows that describe a support request become SupportRequestData
 * through ToSupportRequest, which reads columns by ordinals that CreateMapping looks up and keeps
 * in an OrdinalColumnMapping. Multi-row readers build that mapping once before their loop, while
 * single-row readers use an overload that builds it for that row. The statistics methods instead
 * read plain integer columns by position, and the grid queries turn a sort enum into a column name
 * through a static lookup table. Apart from the readonly connection string and that static table,
 * an instance holds no state, so calls do not depend on one another's order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data
{
    /// <summary>
    /// Handles DB operations for SupportRequest.
    /// </summary>
    public class SupportRequestDataProvider : ISupportRequestDataProvider
    {
        /// <summary>
        /// Maps SupportRequestSortingNames values to actual DB columns.
        /// </summary>
        private static readonly Dictionary<SupportRequestSortingNames, string> SupportRequestSortByColumnNames = new()
        {
            { SupportRequestSortingNames.RequestId, "Id" },
            { SupportRequestSortingNames.QueueName, "QueueName" },
            { SupportRequestSortingNames.CreationTime, "CreationTime" },
            { SupportRequestSortingNames.ElapsedTime, "ElapsedTime" },
            { SupportRequestSortingNames.Status, "Status" },
            { SupportRequestSortingNames.DeviceName, "DevName" },
            { SupportRequestSortingNames.RequestType, "Type" },
            { SupportRequestSortingNames.ResolutionTimeMs, "ResolutionTimeMs" },
            { SupportRequestSortingNames.EndTime, "EndTime" },
            { SupportRequestSortingNames.TechName, "TechName" }
        };

        /// <summary>
        /// Database connection string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Creates an instance of SupportRequestDataProvider.
        /// </summary>
        /// <param name="connectionString">SQL connection string</param>
        public SupportRequestDataProvider(string connectionString)
        {
            // Only null is rejected here; any other string is handed to SqlConnection as it is on
            // every call.
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Saves the support request into DB.
        /// </summary>
        public async Task<(int, SupportRequestData)> SubmitAsync(SupportRequestType supportRequestType, int queueId, string devId, string extras, CancellationToken cancellationToken)
        {
            // The connection exists only for this call. Using declarations dispose in reverse
            // order, so the reader and command declared below are disposed before the connection
            // closes.
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            // The command is run as a stored procedure by name, so every parameter name added
            // below must match a parameter the procedure declares.
            using var command = new SqlCommand("SupportRequest_Submit", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            // The enum is passed through AddWithValue, so the SQL type is inferred from the enum's
            // underlying integer type rather than declared.
            command.Parameters.AddWithValue("@Type", supportRequestType);
            command.Parameters.AddWithValue("@QueueId", queueId);
            command.Parameters.AddWithValue("@DevId", devId);
            command.Parameters.AddWithValue("@Extras", extras);

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Only the first row of the first result set is examined; both the request columns and
            // the ErrorCode column are read from that same row.
            if (await reader.ReadAsync(cancellationToken))
            {
                SupportRequestData request = null;
                // If any request column is missing or has an unexpected type, the exception is
                // discarded and request stays null, so the error code below can still be returned.
                try { request = ToSupportRequest(reader); } catch { }

                int errorCode = 0;
                // ErrorCode reads as 0 when the column is absent or is not an int, because the
                // unboxing cast throws and the exception is ignored.
                try { errorCode = (int)reader["ErrorCode"]; } catch { }

                return (errorCode, request);
            }

            // An empty result set yields (500, null) without any ErrorCode being read.
            return (500, null);
        }

        /// <summary>
        /// Cancels a pending support request.
        /// </summary>
        public async Task<SupportRequestData> CancelAsync(int id, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_Cancel", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Id", id);

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Returns the mapped row, or null when the procedure returns no row; the one-argument
            // ToSupportRequest resolves column ordinals just for this row.
            return await reader.ReadAsync(cancellationToken) ? ToSupportRequest(reader) : null;
        }

        /// <summary>
        /// Assigns a support request to a technician.
        /// </summary>
        public async Task<(bool, SupportRequestData)> AssignAsync(int id, Guid techId, Guid roomId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_Assign", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Id", id);
            command.Parameters.AddWithValue("@TechId", techId);
            command.Parameters.AddWithValue("@RoomId", roomId);

            // @Success is an output bit. Its value is only filled in once the reader below has
            // been closed.
            var successParam = new SqlParameter("@Success", SqlDbType.Bit) { Direction = ParameterDirection.Output };
            command.Parameters.Add(successParam);

            SupportRequestData supportRequest = null;
            // The explicit block disposes the reader before successParam is read at the return.
            // With SqlClient, output parameter values arrive only after the reader is closed, so
            // reading the value inside the block would not see the procedure's result.
            await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                if (await reader.ReadAsync(cancellationToken))
                {
                    supportRequest = ToSupportRequest(reader);
                }
            }

            // The bit output is unboxed directly to bool and paired with the request, which is
            // null when the procedure returned no row. The two values are reported independently
            // of each other.
            return ((bool)successParam.Value, supportRequest);
        }

        /// <summary>
        /// Removes auto assignment for a support request
        /// </summary>
        public async Task<bool> UnAutoAssignAsync(int id, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using (var command = new SqlCommand("SupportRequest_UnAutoAssign", connection)
            {
                CommandType = CommandType.StoredProcedure
            })
            {
                command.Parameters.AddWithValue("@Id", id);

                // True only when the procedure reports at least one affected row.
                // ExecuteNonQueryAsync returns -1 when no row counts are reported, for example
                // under SET NOCOUNT ON, and that also gives false.
                return await command.ExecuteNonQueryAsync(cancellationToken) > 0;
            }
        }

        /// <summary>
        /// Resolves a support request.
        /// </summary>
        public async Task<SupportRequestData> ResolveAsync(int id, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_Resolve", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Id", id);

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Null means the procedure returned no row for this id.
            return await reader.ReadAsync(cancellationToken) ? ToSupportRequest(reader) : null;
        }

        /// <summary>
        /// Closes all new support requests.
        /// </summary>
        public async Task<IList<SupportRequestData>> CloseAllNewAsync(int? queueId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_CloseAllNew", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            // Without a queue id, the @QueueId parameter is left out entirely rather than sent as
            // NULL.
            if (queueId.HasValue)
            {
                command.Parameters.AddWithValue("@QueueId", queueId.Value);
            }

            var result = new List<SupportRequestData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Ordinals come from the result set's schema, so they are looked up once before the
            // loop and reused for every row. CreateMapping throws if an expected column is absent,
            // even when no rows follow.
            var mapping = CreateMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(ToSupportRequest(reader, mapping));
            }

            // An empty list, not null, is returned when the procedure yields no rows.
            return result;
        }

        /// <summary>
        /// Closes an unresolved support request.
        /// </summary>
        public async Task<bool> CloseUnResolvedAsync(int id, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_CloseUnResolved", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Id", id);

            // As in UnAutoAssignAsync, success is judged only by the affected-row count the
            // procedure reports.
            return await command.ExecuteNonQueryAsync(cancellationToken) > 0;
        }

        /// <summary>
        /// Gets a support request by its unique id
        /// </summary>
        /// <param name="id">Id of the support request</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task<SupportRequestData> GetByIdAsync(int id, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetById", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Id", id);

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            return await reader.ReadAsync(cancellationToken) ? ToSupportRequest(reader) : null;
        }

        /// <summary>
        /// Marks support request as resolved by its room id
        /// </summary>
        /// <param name="roomId">Id of the room</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        public async Task<SupportRequestData> ResolveAndGetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using (var command = new SqlCommand("SupportRequest_ResolveAndGetByRoomId", connection)
            {
                CommandType = CommandType.StoredProcedure
            })
            {
                // The room id selects the row here, not the request id. Only the first returned
                // row is mapped, even if the procedure returns several.
                command.Parameters.AddWithValue("@RoomId", roomId);

                using var reader = await command.ExecuteReaderAsync(cancellationToken);
                return await reader.ReadAsync(cancellationToken) ? ToSupportRequest(reader) : null;
            }
        }

        /// <summary>
        /// Gets the active support requests by the specific room ids
        /// </summary>
        /// <param name="roomIds">A list of room ids</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task<IEnumerable<SupportRequestData>> GetActiveSupportRequestsByRoomIdsAsync(IEnumerable<Guid> roomIds, CancellationToken cancellationToken)
        {
            // The room ids are turned into table data under the column name Id before the
            // connection is opened.
            var dataTable = roomIds.CreateIdsTable("Id");

            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetActiveByRoomIds", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            // The parameter is declared explicitly as Structured, which makes it a table-valued
            // parameter. The other id tables in this class go through AddWithValue instead.
            command.Parameters.Add(new SqlParameter("@RoomIds", dataTable)
            {
                SqlDbType = SqlDbType.Structured
            });

            var requests = new List<SupportRequestData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                requests.Add(ToSupportRequest(reader, mapping));
            }

            return requests;

        }

        /// <summary>
        /// Gets all support requests linked to the specified device.
        /// </summary>
        /// <param name="devId">Device public id</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public async Task<IList<SupportRequestData>> GetByDeviceIdAsync(string devId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetByDeviceId", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@DevId", devId);

            var requests = new List<SupportRequestData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                requests.Add(ToSupportRequest(reader, mapping));
            }

            return requests;
        }

        /// <summary>
        /// Gets all support requests assigned to the specified technician.
        /// </summary>
        /// <param name="techId">Technician Id</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        public async Task<IList<SupportRequestData>> GetByTechnicianIdAsync(Guid techId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetByTechnicianId", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@TechId", techId);

            var requests = new List<SupportRequestData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                requests.Add(ToSupportRequest(reader, mapping));
            }

            return requests;
        }

        /// <summary>
        /// Gets a page of support requests from the given queues, filtered and sorted as requested.
        /// </summary>
        public async Task<IList<SupportRequestData>> GetFilteredAsync(
            IList<int> queues,
            int take,
            int skip,
            SupportRequestStatus? status,
            string filter,
            SupportRequestSortingNames? sortBy,
            bool desc,
            CancellationToken cancellationToken)
        {
            var result = new List<SupportRequestData>();

            // A null or empty queue list returns an empty list without any database call.
            if (queues == null || queues.Count == 0)
            {
                return result;
            }

            string sortByColumnName = null;
            if (sortBy.HasValue)
            {
                // The lookup has ten entries. An enum value missing from it throws
                // KeyNotFoundException. For example, DeviceName becomes the column name DevName
                // and RequestId becomes Id.
                sortByColumnName = SupportRequestSortByColumnNames[sortBy.Value];
            }

            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetGridData", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            // The queue ids travel as a table parameter with column name Id, built by the
            // CreateIdsTable extension.
            command.Parameters.AddWithValue("@QueueIds", queues.CreateIdsTable("Id"));
            // Skip and take are passed on without range checks. For example, skip 40 with take 20
            // asks the procedure for the third page of 20 rows.
            command.Parameters.AddWithValue("@Skip", skip);
            command.Parameters.AddWithValue("@Take", take);
            // A null status is sent as DBNull so that the parameter is always present. Otherwise
            // the enum goes through AddWithValue with an inferred type.
            command.Parameters.AddWithValue("@Status", status == null ? DBNull.Value : status.Value);
            command.Parameters.AddWithValue("@SortBy", sortByColumnName ?? (object)DBNull.Value);
            // The sort direction is sent as the integer 1 or 0.
            command.Parameters.AddWithValue("@IsDesc", desc ? 1 : 0);

            // Empty or whitespace-only filters count as no filter and the parameter is omitted,
            // whereas a missing status or sort is sent as NULL.
            if (!string.IsNullOrWhiteSpace(filter))
            {
                command.Parameters.AddWithValue("@Filter", filter);
            }

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(ToSupportRequest(reader, mapping));
            }

            return result;
        }

        /// <summary>
        /// Runs the same grid query as the paged overload, but over all rows (skip 0, take
        /// int.MaxValue), and hands each mapped request to action instead of collecting them. Each
        /// callback is awaited before the next row is read, so the connection and reader stay open
        /// for the whole run. An exception from action ends the reading and disposes them. Unlike
        /// the paged overload, queues is not checked for null or empty here.
        /// </summary>
        public async Task GetFilteredAsync(
            Func<SupportRequestData, Task> action,
            IList<int> queues,
            SupportRequestStatus? status,
            string filter,
            SupportRequestSortingNames? sortBy,
            bool desc,
            CancellationToken cancellationToken)
        {
            // The callback is checked before any connection is opened.
            ArgumentNullException.ThrowIfNull(action);

            string sortByColumnName = null;
            if (sortBy.HasValue)
            {
                sortByColumnName = SupportRequestSortByColumnNames[sortBy.Value];
            }

            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetGridData", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@QueueIds", queues.CreateIdsTable("Id"));
            command.Parameters.AddWithValue("@Skip", 0);
            command.Parameters.AddWithValue("@Take", int.MaxValue);
            command.Parameters.AddWithValue("@Status", status == null ? DBNull.Value : status.Value);
            command.Parameters.AddWithValue("@SortBy", sortByColumnName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@IsDesc", desc ? 1 : 0);

            if (!string.IsNullOrWhiteSpace(filter))
            {
                command.Parameters.AddWithValue("@Filter", filter);
            }

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var data = ToSupportRequest(reader, mapping);
                await action(data);
            }
        }

        /// <summary>
        /// Takes a logic of displaying grouped requests by its status
        /// </summary>
        public async Task<int[]> GetStatByStatusAsync(IList<int> queues, string filter,
            CancellationToken cancellationToken)
            => await ExecuteStatProcedureAsync(
                spName: "SupportRequest_GetStatByStatus",
                queues: queues,
                expectedLen: 3,
                filter: filter,
                cancellationToken: cancellationToken);

        /// <summary>
        /// Takes a logic of displaying grouped requests by its type
        /// </summary>        
        public async Task<int[]> GetStatByTypeAsync(IList<int> queues, string filter, CancellationToken cancellationToken)
            => await ExecuteStatProcedureAsync(
                spName: "SupportRequest_GetStatByType",
                queues: queues,
                expectedLen: 3,
                filter: filter,
                cancellationToken: cancellationToken);

        /// <summary>
        /// Takes a logic of displaying grouped requests by its queue
        /// </summary>        
        public async Task<Dictionary<int, SupportQueueChartData>> GetStatByQueueAsync(IList<int> queues, string filter,
            CancellationToken cancellationToken)
        {
            var result = new Dictionary<int, SupportQueueChartData>();

            // A null or empty queue list yields an empty dictionary without a database call.
            if (queues == null || queues.Count == 0)
                return result;

            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetStatByQueue", connection)
            {
                CommandType = CommandType.StoredProcedure,
            };
            command.Parameters.AddWithValue("@QueueIds", queues.CreateIdsTable("Id"));

            if (!string.IsNullOrWhiteSpace(filter))
            {
                command.Parameters.AddWithValue("@Filter", filter);
            }

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                // Columns are read by position, not by name: 0 is the queue id, 1 the queue name
                // and 2 the request count. A NULL in any of them makes the typed getter throw, and
                // a queue id repeated in the result set makes Dictionary.Add throw.
                int queueId = reader.GetInt32(0);
                string queueName = reader.GetString(1);
                int srCount = reader.GetInt32(2);
                result.Add(queueId, new SupportQueueChartData
                {
                    Name = queueName,
                    SrCount = srCount,
                });
            }

            return result;
        }

        /// <summary>
        /// This function simply evaluates the average waiting and completion time of requests.
        /// </summary>
        public async Task<(int, int)> GetAverageTimeAsync(IList<int> queues,
            string filter, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetAverageTime", connection)
            {
                CommandType = CommandType.StoredProcedure,
            };
            // Unlike the other statistics methods, a null or empty queue list is not
            // short-circuited here and goes straight to CreateIdsTable.
            command.Parameters.AddWithValue("@QueueIds", queues.CreateIdsTable("Id"));

            if (!string.IsNullOrWhiteSpace(filter))
            {
                command.Parameters.AddWithValue("@Filter", filter);
            }

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Only the first row is read. Column 0 becomes the waiting average and column 1 the
            // completion average, in tuple order.
            if (await reader.ReadAsync(cancellationToken))
            {
                var waitingAverage = reader.GetInt32(0);
                var completionAverage = reader.GetInt32(1);
                return (waitingAverage, completionAverage);
            }

            // (-1, -1) means the procedure returned no row, which keeps it apart from averages
            // that are really zero.
            return (-1, -1);
        }

        /// <summary>
        /// Gets the timed-out support requests
        /// </summary>
        /// <param name="numMax">Amounts of requests</param>
        /// <param name="cancellationToken">Cancellation Token</param>
        public async Task<IList<int>> GetTimedOutAsync(int? numMax, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_GetTimedOut", connection)
            {
                CommandType = CommandType.StoredProcedure,
            };
            // Without a limit, the @NumMax parameter is omitted entirely.
            if (numMax.HasValue)
            {
                command.Parameters.AddWithValue("@NumMax", numMax);
            }

            var result = new List<int>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                // Each row contributes only its first column, unboxed to int, so that column must
                // come back as an int. The list holds ids, not mapped requests.
                result.Add((int)reader.GetValue(0));
            }

            return result;
        }

        /// <summary>
        /// Nullify requests which are related to the specified users
        /// </summary>
        public async Task AnonymizeUsersAsync(IList<string> devIds, IList<Guid> techIds, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_AnonymizeByIds", connection)
            {
                CommandType = CommandType.StoredProcedure,
            };
            // Both id lists are sent as table parameters in one call. Nothing is returned, so
            // whether any rows changed is not reported.
            command.Parameters.AddWithValue("@DevIds", devIds.CreateIdsTable("Id"));
            command.Parameters.AddWithValue("@TechIds", techIds.CreateIdsTable("Id"));

            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        /// <summary>
        /// Sends the queue id and the candidate technician ids to the auto-assign procedure.
        /// Returns the first row it yields, mapped to a request, or null when no row comes back.
        /// </summary>
        public async Task<SupportRequestData> TryAutoAssignNextAsync(int queueId, IList<Guid> techIds, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_TryAutoAssignNext", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@QueueId", queueId);
            command.Parameters.AddWithValue("@Technicians", techIds.CreateIdsTable("Id"));

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            return await reader.ReadAsync(cancellationToken) ? ToSupportRequest(reader) : null;
        }

        /// <summary>
        /// Auto-assigns a support request to the suitable technician.
        /// </summary>
        public async Task<SupportRequestData> AutoAssignAsync(IList<Guid> techIds, int id, CancellationToken cancellationToken)
        {
            // Delegates with no previous technician and no previous auto-assignment time, so
            // @TechId and @AutoAssignmentTime are left out, and the away-user output is discarded.
            var res = await ReAutoAssignAsync(techIds, id, null, null, cancellationToken);
            return res.Item1;
        }

        /// <summary>
        /// Auto-assigns a support request to the suitable technician, re-assigning ongoing support request if able.
        /// Returns the assigned support request and the user ID of the user who went away, if any.
        /// </summary>
        public async Task<(SupportRequestData, Guid?)> ReAutoAssignAsync(IList<Guid> techIds, int id, Guid? techId, DateTime? autoAssignmentTime, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand("SupportRequest_ReAutoAssign", connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@Technicians", techIds.CreateIdsTable("Id"));
            command.Parameters.AddWithValue("@Id", id);
            // The previous technician and the auto-assignment time are sent only as a pair, and
            // only when techId is set; autoAssignmentTime on its own is ignored.
            if (techId.HasValue)
            {
                command.Parameters.AddWithValue("@TechId", techId);
                command.Parameters.AddWithValue("@AutoAssignmentTime", autoAssignmentTime);
            }

            // The procedure fills in this output parameter. As with @Success in AssignAsync, it
            // can only be read after the reader block below has closed.
            var awayUserIdParam = new SqlParameter("@AwayUserId", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
            command.Parameters.Add(awayUserIdParam);

            SupportRequestData supportRequest = null;
            await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                if (await reader.ReadAsync(cancellationToken))
                {
                    supportRequest = ToSupportRequest(reader);
                }
            }

            // A DBNull output becomes a null Guid; otherwise the boxed uniqueidentifier is unboxed
            // to Guid?.
            var awayUserId = awayUserIdParam.Value != DBNull.Value ? (Guid?)awayUserIdParam.Value : null;

            return (supportRequest, awayUserId);
        }

        /// <summary>
        /// Executes a stored procedure that returns a fixed-size array of statistics.
        /// </summary>
        /// <param name="spName">Stored procedure name</param>
        /// <param name="queues">List of queue IDs</param>
        /// <param name="expectedLen">Expected length of the returned array</param>
        /// <param name="filter">Optional filter string</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Array of integers representing stats per index</returns>
        private async Task<int[]> ExecuteStatProcedureAsync(
            string spName,
            IList<int> queues,
            int expectedLen,
            string filter,
            CancellationToken cancellationToken)
        {
            // A null or empty queue list returns an all-zero array of the expected length with no
            // database call, for example [0, 0, 0] when expectedLen is 3.
            if (queues == null || queues.Count == 0)
                return Enumerable.Repeat(0, expectedLen).ToArray();

            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand(spName, connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            command.Parameters.AddWithValue("@QueueIds", queues.CreateIdsTable("Id"));

            if (!string.IsNullOrWhiteSpace(filter))
            {
                command.Parameters.AddWithValue("@Filter", filter);
            }

            // Slots that are never filled keep their default value of 0.
            var result = new int[expectedLen];
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Only the first row counts, because the loop body returns after copying from it.
            while (await reader.ReadAsync(cancellationToken))
            {
                for (int i = 0; i < expectedLen; i++)
                {
                    // With expectedLen 3, a row of (5, 2, 7) gives [5, 2, 7]. A row with only two
                    // columns, or with a NULL or non-int third column, makes GetInt32(2) throw;
                    // the break ends the copy and the result is [5, 2, 0]. Columns after the
                    // failing one are not tried.
                    try
                    {
                        result[i] = reader.GetInt32(i);
                    }
                    catch
                    {
                        break;
                    }
                }

                return result;
            }

            // Reached only when the procedure returns no rows. The caller then gets null rather
            // than a zero-filled array, unlike the empty-queue path above.
            return null;
        }

        /// <summary>
        /// Single-row convenience overload. It resolves ordinals from the current result set on
        /// every call, so the loops use the two-argument overload with a mapping built once.
        /// </summary>
        private static SupportRequestData ToSupportRequest(SqlDataReader reader)
        {
            var mapping = CreateMapping(reader);
            return ToSupportRequest(reader, mapping);
        }

        /// <summary>
        /// Builds a SupportRequestData from the current row using precomputed ordinals. Id, PubId,
        /// QueueId, QueueName, Type and Status are cast without a null check, so a NULL in any of
        /// them throws InvalidCastException. Every other column is copied only when it is not
        /// DBNull; otherwise the property keeps whatever value the new object had.
        /// </summary>
        private static SupportRequestData ToSupportRequest(SqlDataReader reader,
            OrdinalColumnMapping mapping)
        {
            var supportRequest = new SupportRequestData
            {
                Id = (int)reader.GetValue(mapping.Id),
                PubId = (string)reader.GetValue(mapping.PubId),
                QueueId = (int)reader.GetValue(mapping.QueueId),
                QueueName = (string)reader.GetValue(mapping.QueueName),
                Type = (SupportRequestType)reader.GetValue(mapping.Type),
                Status = (SupportRequestStatus)reader.GetValue(mapping.Status)
            };

            var value = reader.GetValue(mapping.TechId);
            if (value != DBNull.Value)
            {
                supportRequest.TechId = (Guid)value;
            }

            value = reader.GetValue(mapping.TechName);
            if (value != DBNull.Value)
            {
                supportRequest.TechName = (string)value;
            }

            value = reader.GetValue(mapping.DevId);
            if (value != DBNull.Value)
            {
                supportRequest.DevId = (string)value;
            }

            value = reader.GetValue(mapping.DevName);
            if (value != DBNull.Value)
            {
                supportRequest.DevName = (string)value;
            }

            value = reader.GetValue(mapping.RoomId);
            if (value != DBNull.Value)
            {
                supportRequest.RoomId = (Guid)value;
            }

            value = reader.GetValue(mapping.CreationTime);
            if (value != DBNull.Value)
            {
                // SpecifyKind only labels the value as UTC and does not convert it, so the stored
                // time is read as if the database held UTC. The same applies to the other
                // timestamps below.
                supportRequest.CreationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            value = reader.GetValue(mapping.AssignmentTime);
            if (value != DBNull.Value)
            {
                supportRequest.AssignmentTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            value = reader.GetValue(mapping.EndTime);
            if (value != DBNull.Value)
            {
                supportRequest.EndTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            value = reader.GetValue(mapping.ResolutionTimeMs);
            if (value != DBNull.Value)
            {
                // The value is unboxed directly to long, so the column must come back as bigint;
                // an int column would throw InvalidCastException here.
                supportRequest.ResolutionTimeMs = (long)value;
            }

            value = reader.GetValue(mapping.AutoAssignmentTime);
            if (value != DBNull.Value)
            {
                supportRequest.AutoAssignmentTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            value = reader.GetValue(mapping.Extras);
            if (value != DBNull.Value)
            {
                supportRequest.Extras = (string)value;
            }

            return supportRequest;
        }

        /// <summary>
        /// Resolves each expected column name to its ordinal in the current result set. GetOrdinal
        /// throws IndexOutOfRangeException when a name is absent, so any procedure whose rows go
        /// through ToSupportRequest must return all seventeen columns, in any order.
        /// </summary>
        private static OrdinalColumnMapping CreateMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                PubId = reader.GetOrdinal("PubId"),
                Type = reader.GetOrdinal("Type"),
                Status = reader.GetOrdinal("Status"),
                DevId = reader.GetOrdinal("DevId"),
                DevName = reader.GetOrdinal("DevName"),
                TechId = reader.GetOrdinal("TechId"),
                TechName = reader.GetOrdinal("TechName"),
                RoomId = reader.GetOrdinal("RoomId"),
                CreationTime = reader.GetOrdinal("CreationTime"),
                AssignmentTime = reader.GetOrdinal("AssignmentTime"),
                EndTime = reader.GetOrdinal("EndTime"),
                ResolutionTimeMs = reader.GetOrdinal("ResolutionTimeMs"),
                AutoAssignmentTime = reader.GetOrdinal("AutoAssignmentTime"),
                QueueId = reader.GetOrdinal("QueueId"),
                QueueName = reader.GetOrdinal("QueueName"),
                Extras = reader.GetOrdinal("Extras")
            };
        }

        /// <summary>
        /// Holds the column ordinals of one result set, so loops avoid a name lookup per column per
        /// row. The values are valid only for the reader they were taken from.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public int Id;
            public int PubId;
            public int Type;
            public int Status;
            public int DevId;
            public int TechId;
            public int RoomId;
            public int CreationTime;
            public int AssignmentTime;
            public int EndTime;
            public int ResolutionTimeMs;
            public int QueueId;
            public int QueueName;
            public int AutoAssignmentTime;
            public int TechName;
            public int DevName;
            public int Extras;
        }
    }
}
