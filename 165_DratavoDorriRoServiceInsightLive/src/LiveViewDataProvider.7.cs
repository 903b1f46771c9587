/*
 * Runs view and saved-session maintenance commands through SQL Server stored procedures. Each
 * public method hands a parameter-filling callback to Query. Query opens a new connection from d,
 * creates one command on it and awaits the callback. The connection and command are disposed when
 * that await ends. None of these methods return data, only completion; the effect of each is
 * decided by the stored procedure its helper names.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using log4net;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        /// <summary>
        /// Failures from opening the connection or from the procedure itself arrive through the
        /// returned task.
        /// </summary>
        public Task DeleteView(int viewId) => Query(command => 
            DeleteViewInternal(command, viewId));

        private static async Task DeleteViewInternal(SqlCommand command, int viewId)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_DeleteView";

            command.Parameters.Add(new SqlParameter("@viewId", viewId) {
                SqlDbType = SqlDbType.Int,
            });

            await command.ExecuteNonQueryAsync();
        }
        
        public Task RenameView(int id, string? updatedName, bool isSession) => Query(command => 
            RenameViewInternal(command, id, updatedName, isSession));

        private static async Task RenameViewInternal(SqlCommand command, int id, string? updatedName, bool isSession)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_RenameView";

            command.Parameters.Add(new SqlParameter("@id", id) {
                SqlDbType = SqlDbType.Int,
            });
            // A null name throws ArgumentNullException inside the async helper. It therefore
            // arrives through the returned task after Query has already opened the connection, and
            // before the procedure runs.
            command.Parameters.Add(new SqlParameter("@updatedName", updatedName ?? throw new ArgumentNullException(nameof(updatedName))) {
                SqlDbType = SqlDbType.NVarChar,
            });
            // isSession is sent as a SQL bit, so true becomes 1 and false becomes 0.
            command.Parameters.Add(new SqlParameter("@isSession", isSession) {
                SqlDbType = SqlDbType.Bit,
            });

            await command.ExecuteNonQueryAsync();
        }

        public Task DuplicateView(int viewId, string? vName) => Query(command => 
            DuplicateViewInternal(command, viewId, vName));

        private static async Task DuplicateViewInternal(SqlCommand command, int viewId, string? vName)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_DuplicateView";

            command.Parameters.Add(new SqlParameter("@viewId", viewId) {
                SqlDbType = SqlDbType.Int,
            });
            // The same null rule as the rename applies: the error comes only after the connection
            // is open.
            command.Parameters.Add(new SqlParameter("@vName", vName ?? throw new ArgumentNullException(nameof(vName))) {
                SqlDbType = SqlDbType.NVarChar,
            });

            await command.ExecuteNonQueryAsync();
        }

        public Task DeleteSavedSession(int savId) => Query(command => 
            DeleteSavedSessionInternal(command, savId));

        private static async Task DeleteSavedSessionInternal(SqlCommand command, int savId)
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_DeleteSavedSession";

            command.Parameters.Add(new SqlParameter("@savId", savId) {
                SqlDbType = SqlDbType.Int,
            });

            await command.ExecuteNonQueryAsync();
        }

        async Task Query(Func<SqlCommand, Task> query)
        {
            // A connection is created for each call, so calls share no connection state; the using
            // statement disposes it once the awaited callback finishes or throws.
            using var database = new SqlConnection(d);
            
            await database.OpenAsync();

            using var command = database.CreateCommand();
            // The callback must finish all its work on the command within its task, because the
            // command and connection are disposed as soon as that task completes.
            await query(command);
        }
    }
}
