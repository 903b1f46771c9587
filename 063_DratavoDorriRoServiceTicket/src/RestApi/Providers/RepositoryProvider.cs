/*
 * Writes a thumbnail for a file record to SQL Server by converting the stream's bytes to a Base64
 * string and passing it, with the file id, to the im_UpdateActivity_Thumbnail stored procedure.
 * Each call opens and disposes its own connection built from the stored connection string.
 */
using System;
using System.Data;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    using System.IO;

    using Microsoft.Data.SqlClient;

    public sealed class RepositoryProvider : IRepositoryProvider
    {
        #region Private Attributes

        private readonly string _connectionString;
        private const string updateWithThumbnail = "im_UpdateActivity_Thumbnail";

        #endregion

        #region Constructors

        public RepositoryProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Exposed only through the interface, so callers need an IRepositoryProvider reference to
        /// read it.
        /// </summary>
        string IRepositoryProvider.ConnectionString => _connectionString;

        #endregion

        #region Public Member Functions
        
        public void SaveThumbnail(MemoryStream stream, string fileId)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // ToArray copies the whole stream contents regardless of its current Position.
            string thumbnail = Convert.ToBase64String(stream.ToArray());

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                using (var command = new SqlCommand(updateWithThumbnail, connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("fileId", fileId);
                    command.Parameters.AddWithValue("thumbnail", thumbnail);
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }

        #endregion
    }
}
