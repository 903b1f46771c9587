/*
 * Reads and changes the links between tickets and devices through SQL Server stored procedures.
 * Every call opens and disposes its own connection built from the stored connection string. Lists
 * of device ids travel as single-column DataTables sent as table-valued parameters. Adding,
 * removing and listing associations, searching tickets for a device and updating sync status share
 * no state beyond that string, so callers may use them in any order.
 */
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;
 
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    internal class TicketDeviceProvider : ITicketDeviceProvider
    {
        /// <summary>
        /// Kept unchanged after construction and used to open a new connection for every call.
        /// </summary>
        private readonly string connectionString;
 
        public TicketDeviceProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }
 
        public async Task<int> AssociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds)
        {
            // Checks run in order userId, ticketId, deviceIds, and the first failure throws an
            // ArgumentException whose message is the parameter name.
            if (userId == Guid.Empty)
            {
                throw new ArgumentException("userId");
            }
 
            if (ticketId <= 0)
            {
                throw new ArgumentException("ticketId");
            }
 
            if(deviceIds.IsNullOrEmpty())
            {
                throw new ArgumentException("deviceIds");
            }
 
            // The single "Id" column of strings must match the layout of the table type the
            // procedure expects. Ids are added in input order and duplicates are passed through as
            // they are.
            var deviceIdTable = new DataTable();
            deviceIdTable.Columns.Add("Id", typeof(string));
 
            foreach (var id in deviceIds)
            {
                deviceIdTable.Rows.Add(id);
            }
 
            await using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync();
 
            await using var command = connection.CreateCommand();
 
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_AddDevicesToTicket";
            command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId) { SqlDbType = SqlDbType.Int });
            // Structured makes SqlClient send the DataTable as a table-valued parameter, so one
            // round trip carries every device id.
            command.Parameters.Add(new SqlParameter("@asstDeviceIds", deviceIdTable) { SqlDbType = SqlDbType.Structured });
 
            // Holds the affected-row count that the server reports for the procedure.
            var result = await command.ExecuteNonQueryAsync();
            return !result.Equals(DBNull.Value) ? (int)result : -1;
        }
 
        public SearchResult<ExtendedTicketModel> SearchTicketsForDevice(string deviceId, string filter, bool wfs, Guid userId, string order, int skip, int take)
        {
            // Only the device id is checked. Filter, order and paging values go to the procedure
            // unchecked.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentException("deviceId");
            }
 
            var result = new SearchResult<ExtendedTicketModel>();
 
            using var connection = new SqlConnection(this.connectionString);
            connection.Open();
 
            using var cmd = new SqlCommand("im_GetTicketsByDevice", connection);
 
            cmd.CommandType = CommandType.StoredProcedure;
 
            cmd.Parameters.AddWithValue("deviceId", deviceId);
            cmd.Parameters.AddWithValue("searchString", filter);
            cmd.Parameters.AddWithValue("wfs", wfs);
            cmd.Parameters.AddWithValue("userId", userId);
            cmd.Parameters.AddWithValue("sort", order);
            cmd.Parameters.AddWithValue("skip", skip);
            cmd.Parameters.AddWithValue("take", take);
 
            // The procedure reports the full match count in the @count output parameter.
            cmd.Parameters
               .Add("@count", SqlDbType.Int)
               .Direction = ParameterDirection.Output;
 
            // The procedure is expected to return one scalar holding the page of tickets as JSON
            // text, which is parsed into models.
            try
            {
                // Tickets whose IsDeleted is true are dropped, and a null IsDeleted counts as not
                // deleted. For example, a page of 10 with 2 deleted gives 8 results, while Total
                // still comes from @count.
                result.Results =
                    cmd
                       .ExecuteScalar()
                        .AsJsonArray(false)
                        .Apply(Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<ExtendedTicketModel>>)
                        .Where(ticket => !ticket.IsDeleted.GetValueOrDefault())
                        .ToList();
                // Total is the full match count from the @count output parameter, falling back to
                // the size of this filtered page when no count is returned.
                result.Total = cmd.Parameters["@count"].Value is int count ? count : result.Results.Count();
            }
            catch (KeyNotFoundException)
            {
                // When a KeyNotFoundException escapes reading or parsing, the search reports an
                // empty page with a total of zero instead of failing.
                result.Results = Enumerable.Empty<ExtendedTicketModel>();
                result.Total = 0;
            }
 
            return result;
        }
 
        public async Task<DevicesAssociationResult> DisassociateDevices(Guid userId, int ticketId, IReadOnlyCollection<string> deviceIds)
        {
            // Unlike AssociateDevices, this method does not check the device list before building
            // the table.
            if (userId == Guid.Empty)
            {
                throw new ArgumentException("userId");
            }
 
            if (ticketId <= 0)
            {
                throw new ArgumentException("ticketId");
            }
 
            var deviceIdTable = new DataTable();
            deviceIdTable.Columns.Add("Id", typeof(string));
 
            foreach (var id in deviceIds)
            {
                deviceIdTable.Rows.Add(id);
            }
 
            using var con = new SqlConnection(this.connectionString);
            con.Open();
            using var cmd = new SqlCommand("im_DeleteDeviceFromTicket", con);
 
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("userId", userId);
            cmd.Parameters.AddWithValue("ticketId", ticketId);
            cmd.Parameters.AddWithValue("asstDeviceIds", deviceIdTable);
 
            // The procedure returns one row per device id, giving the device id and a numeric
            // association status.
            using var reader = await cmd.ExecuteReaderAsync();
            const int deleted = 1; //internal constant in SQL Proc
            const int notAssociated = 2; //internal constant in SQL Proc
            var deletedDeviceIds = new List<string>();
            var nonAssociatedDeviceIds = new List<string>();
            var nonExistentDeviceIds = new List<string>();
            while (await reader.ReadAsync())
            {
                var associationStatus = reader.GetInt32(reader.GetOrdinal("AssociationStatus"));
 
                var deviceId = reader.GetString(reader.GetOrdinal("McDeviceId"));
 
                // Status 1 puts the id in Updated and status 2 in NotUpdated. Any other value,
                // such as 0 or 3, puts it in NotAccessible.
                switch (associationStatus)
                {
                    case deleted:
                        deletedDeviceIds.Add(deviceId);
                        break;
                    case notAssociated:
                        nonAssociatedDeviceIds.Add(deviceId);
                        break;
                    default:
                        nonExistentDeviceIds.Add(deviceId);
                        break;
                }
            }
            // Each list keeps the order in which the reader returned its rows.
            return new DevicesAssociationResult
            {
                Updated = deletedDeviceIds,
                NotUpdated = nonAssociatedDeviceIds,
                NotAccessible = nonExistentDeviceIds,
            };
        }
 
        public async Task<IReadOnlyCollection<AssociatedDeviceEntity>> GetAssociatedDevices(int ticketId)
        {
 
            // Only positive ticket ids are accepted, and zero or a negative value throws before
            // any connection opens.
            if (ticketId <= 0)
            {
                throw new ArgumentException("ticketId");
            }
            
            await using var connection = new SqlConnection(this.connectionString);
            await using var command = connection.CreateCommand();
 
            await connection.OpenAsync();
 
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_GetTicketDevices";
            command.Parameters.Add(new SqlParameter("@ticketId", ticketId));
 
            await using var reader = await command.ExecuteReaderAsync();
 
            var devices = new List<AssociatedDeviceEntity>();
 
            // Ordinals are looked up once, before the first row, because the result schema is
            // known as soon as the reader opens. If a column is missing, GetOrdinal throws an
            // IndexOutOfRangeException.
            var deviceIdOrdinal = reader.GetOrdinal("DeviceId");
            var mcDeviceIdOrdinal = reader.GetOrdinal("McDeviceId");
            var syncStatus = reader.GetOrdinal("SyncStatus");
            var mcConnectionIdOrdinal = reader.GetOrdinal("McConnectionId");
            var deviceName = reader.GetOrdinal("DeviceName");
 
            while (await reader.ReadAsync())
            {
                // McDeviceId, McConnectionId and DeviceName may be NULL and map to null. DeviceId
                // and SyncStatus are read directly, so the stored byte is cast straight to the
                // SyncStatus enum.
                devices.Add(
                    new AssociatedDeviceEntity
                    {
                        DeviceId = reader.GetInt32(deviceIdOrdinal),
                        McDeviceId = reader.IsDBNull(mcDeviceIdOrdinal) ? null : reader.GetString(mcDeviceIdOrdinal),
                        SyncStatus = (SyncStatus)reader.GetByte(syncStatus),
                        McConnectionId = reader.IsDBNull(mcConnectionIdOrdinal) ? null : reader.GetByte(mcConnectionIdOrdinal),
                        DeviceName = reader.IsDBNull(deviceName) ? null : reader.GetString(deviceName)
                    });
            }
 
            // When the ticket has no devices, the result is an empty list, not null.
            return devices;
        }
 
        public async Task<int> UpdateTicketDeviceSyncStatus(int ticketId, IEnumerable<int> deviceIds, SyncStatus syncStatus)
        {
            // This table holds integer device ids, unlike the string ids used by the association
            // methods.
            var deviceIdTable = new DataTable();
            deviceIdTable.Columns.Add("Id", typeof(int));
 
            // An empty sequence produces an empty table-valued parameter, and the call still goes
            // to the procedure.
            foreach (var id in deviceIds)
            {
                deviceIdTable.Rows.Add(id);
            }
 
            await using var connection = new SqlConnection(this.connectionString);
            connection.Open();
            await using var command = new SqlCommand("im_UpdateTicketDeviceSyncStatus", connection);
            
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@TicketId", ticketId);
            command.Parameters.AddWithValue("@DeviceIds", deviceIdTable);
            // The enum goes to the procedure as its integer value.
            command.Parameters.AddWithValue("@SyncStatus", (int)syncStatus);
 
            // Returns the affected-row count that the server reports for the update.
            return await command.ExecuteNonQueryAsync();
        }
    }
}
