/*
 * Loads the default license record by calling the im_GetDefaultMcLicense stored procedure and maps
 * its McGuid and McRegCode columns onto McLicenseData. GetMcLicenseAsync opens a connection for
 * each call, looks up the column ordinals by name once, then reads both values from the first row
 * as strings.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    public class McLicenseData
    {
        public string McGuid { get; set; }

        public string McRegCode { get; set; }
    }

    public class McLicenseDataProvider : IMcLicenseDataProvider
    {
        private readonly string _connectionString;

        /// <summary>
        /// Only null is rejected. An empty string is stored and fails later, when the connection is
        /// opened.
        /// </summary>
        public McLicenseDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }

        public async Task<McLicenseData> GetMcLicenseAsync()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetDefaultMcLicense";

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        // The result of ReadAsync is ignored. When the procedure returns no row,
                        // GetValue throws InvalidOperationException rather than returning empty
                        // data.
                        await reader.ReadAsync();
                        
                        OrdinalColumnMapping mapping = GetColumnMapping(reader);
                        return CreateMcLicenseData(reader, mapping);
                    }
                }
            }
        }

        /// <summary>
        /// Convert.ToString turns a DBNull value into an empty string, so NULL columns become ""
        /// rather than null.
        /// </summary>
        private McLicenseData CreateMcLicenseData(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            return new McLicenseData
            {
                McGuid = Convert.ToString(reader.GetValue(mapping.McGuid)),
                McRegCode = Convert.ToString(reader.GetValue(mapping.McRegCode))
            };
        }

        /// <summary>
        /// Looking ordinals up by name keeps the mapping independent of column order. GetOrdinal
        /// throws IndexOutOfRangeException when a column is missing.
        /// </summary>
        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                McGuid = reader.GetOrdinal(@"McGuid"),
                McRegCode = reader.GetOrdinal(@"McRegCode")
            };
        }

        internal class OrdinalColumnMapping
        {
            public int McGuid;
            public int McRegCode;
        }
    }
}
