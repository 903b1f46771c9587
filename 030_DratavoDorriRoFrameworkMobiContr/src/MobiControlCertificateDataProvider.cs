/*
 * Reads certificate rows from the MobiControl SystemCert table and returns each one's certificate
 * text with its private key decrypted and written as lowercase hex. Each public query opens its
 * own connection, walks the result rows, and hands each row to GetCertData, which reads CertData,
 * KeyData and DataKeyId. When a DataKeyId is present, GetDatabaseKey fetches that key and its
 * algorithm id from the DataKey table over a second connection. A positive algorithm id selects
 * SDP decryption of Base64 key text; otherwise the key text is parsed as hex and decrypted with
 * legacy 3DES. A row that can't be read, keyed or decrypted is dropped.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl
{
    /// <summary>
    /// MobiControl certificate data provider.
    /// </summary>
    public static class MobiControlCertificateDataProvider
    {
        /// <summary>
        /// Two hex characters encode one byte; used for sizing and stepping in both hex
        /// conversions.
        /// </summary>
        private const int hexSize = 2;
        /// <summary>
        /// Radix passed to Convert.ToByte when parsing each two-character pair.
        /// </summary>
        private const int hexBase = 16;

        /// <summary>
        /// Get all certificates from MobiControl.
        /// </summary>
        /// <param name="connectionString">The MobiControl DB connection string.</param>
        /// <param name="certType">The cert type to be fetched.</param>
        /// <returns>The MobiControl Certificate Data.</returns>
        public static Collection<MobiControlCertificateData> GetAll(string connectionString, int certType)
        {
            // Returned as-is when no row qualifies, so callers get an empty collection, not null.
            Collection<MobiControlCertificateData> allCertsCollection = new Collection<MobiControlCertificateData>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // Newest expiry first, so index 0 holds the cert with the latest NotAfterDate
                    // among those that decrypt.
                    command.CommandText = "SELECT * FROM [dbo].[SystemCert] WHERE CertType = @certType ORDER BY NotAfterDate DESC";
                    command.Parameters.Add(new SqlParameter("@certType", certType) { SqlDbType = System.Data.SqlDbType.TinyInt });

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.HasRows && reader.Read())
                        {
                            // The connection string is passed on, not this connection, because the
                            // key lookup opens a separate connection while this reader is still
                            // open.
                            MobiControlCertificateData newCertData = GetCertData(connectionString, reader);

                            // Rows that fail to read or decrypt are skipped instead of ending the
                            // whole list.
                            if (newCertData != null)
                            {
                                allCertsCollection.Add(newCertData);
                            }
                        }

                        return allCertsCollection;
                    }
                }
            }
        }

        /// <summary>
        /// Get RC cert data asynchronously.
        /// </summary>
        /// <param name="connectionString">The MobiControl DB connection string.</param>
        /// <returns>The MobiControl RC certificate Data.</returns>
        public static async Task<MobiControlCertificateData> GetRcCertificateAsync(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // Only the cert whose IssuerCertId equals the Data value of the Settings row
                    // named SSLRootCA qualifies, with cert type fixed at 3.
                    command.CommandText = "SELECT * from [dbo].[SystemCert] sc join [dbo].[Settings] st on sc.IssuerCertId = st.Data WHERE CertType=@certType AND st.Name=@name";
                    command.Parameters.Add(new SqlParameter("@certType", 3) { SqlDbType = System.Data.SqlDbType.TinyInt });
                    command.Parameters.Add(new SqlParameter("@name", "SSLRootCA") { SqlDbType = System.Data.SqlDbType.NVarChar });

                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        while (reader.HasRows && reader.Read())
                        {
                            MobiControlCertificateData newCertData = GetCertData(connectionString, reader);

                            if (newCertData != null)
                            {
                                // The first row that decrypts wins; any later matching rows are
                                // ignored.
                                return newCertData;
                            }
                        }

                        // Null means no row matched or none could be decrypted.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the MobiControl root certificate data.
        /// </summary>
        /// <param name="connectionString">The MobiControl DB connection string.</param>
        /// <returns>The MobiControl Certificate Data.</returns>
        public static MobiControlCertificateData GetMobiControlRootCertificateData(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    // Same join as the RC lookup, but with cert type 1.
                    command.CommandText = "SELECT * from [dbo].[SystemCert] sc join [dbo].[Settings] st on sc.IssuerCertId = st.Data WHERE CertType=@certType AND st.Name=@name";
                    command.Parameters.Add(new SqlParameter("@certType", 1) { SqlDbType = System.Data.SqlDbType.TinyInt });
                    command.Parameters.Add(new SqlParameter("@publish", 1) { SqlDbType = System.Data.SqlDbType.TinyInt });
                    command.Parameters.Add(new SqlParameter("@name", "SSLRootCA") { SqlDbType = System.Data.SqlDbType.NVarChar });

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.HasRows && reader.Read())
                        {
                            MobiControlCertificateData newCertData = GetCertData(connectionString, reader);

                            if (newCertData != null)
                            {
                                return newCertData;
                            }
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one result from the reader's current row, or returns null; read and decrypt
        /// exceptions are caught here, so it does not throw for them.
        /// </summary>
        private static MobiControlCertificateData GetCertData(string connectionString, SqlDataReader reader)
        {
            string certDataString = null;
            string keyDataString = null;
            int? dataKeyId = null;

            try
            {
                certDataString = reader["CertData"].ToString();
                keyDataString = reader["KeyData"].ToString();
                // The cast throws if DataKeyId is DBNull; the catch then leaves dataKeyId null
                // while the two strings already read are kept, so the row takes the legacy path.
                dataKeyId = (int)reader["DataKeyId"];
            }
            catch
            {
                // Exception not handled.
            }

            // Missing or empty cert or key text makes the row unusable.
            if (string.IsNullOrEmpty(certDataString) || string.IsNullOrEmpty(keyDataString))
            {
                return null;
            }

            int encryptionType = 0;
            byte[] encryptionKey = null;

            // With no DataKeyId, encryptionType stays 0 and the legacy branch runs; a key id whose
            // lookup fails drops the row.
            if (dataKeyId != null && !GetDatabaseKey(connectionString, dataKeyId.Value, out encryptionKey, out encryptionType))
            {
                return null;
            }

            try
            {
                // A positive algorithm id means the stored key is Base64 for SDP; 0 means it is
                // hex for legacy 3DES, so "0aff" becomes bytes 0x0A 0xFF before decrypting.
                keyDataString = PrintHexString(encryptionType > 0
                    ? SystemCertificate.DecryptWithSDP(Convert.FromBase64String(keyDataString), encryptionKey, encryptionType)
                    : SystemCertificate.DecryptWithLegacy3Des(StringToByteArray(keyDataString)));

                return new MobiControlCertificateData
                {
                    CertData = certDataString,
                    KeyData = keyDataString
                };
            }
            catch
            {
                // Exception not handled.
            }

            return null;
        }

        /// <summary>
        /// Returns true with the first DataKey row's key bytes and algorithm id. Returns false with
        /// null and 0 when no row matches or any step throws.
        /// </summary>
        private static bool GetDatabaseKey(string connectionString, int dataKeyId, out byte[] encryptionKey, out int encryptionVersion)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        command.CommandText = "SELECT EncryptionKey, EncryptionAlgorithmId FROM DataKey WHERE DataKeyId = @DataKeyId";
                        command.Parameters.AddWithValue("@DataKeyId", dataKeyId);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                encryptionKey = (byte[])reader.GetValue(0);
                                // Parsed from the value's text, so text that is not an integer
                                // throws, is caught, and gives false.
                                encryptionVersion = int.Parse(reader.GetValue(1).ToString());

                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Exception not handled.
            }

            encryptionKey = null;
            encryptionVersion = 0;
            return false;
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} gives "0aff"; an empty
        /// array gives an empty string.
        /// </summary>
        private static string PrintHexString(byte[] bytes)
        {
            StringBuilder strBuilder = new StringBuilder(bytes.Length * hexSize);
            foreach (byte b in bytes)
            {
                strBuilder.AppendFormat("{0:x2}", b);
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Parses pairs of hex digits: "0aff" has 4 chars, giving a 2-byte array holding 10 and
        /// 255. An odd length makes the last Substring throw, as does a non-hex pair; GetCertData
        /// catches either and drops the row.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            int numChars = hex.Length;
            byte[] bytes = new byte[numChars / hexSize];

            for (int i = 0; i < numChars; i += hexSize)
            {
                bytes[i / hexSize] = Convert.ToByte(hex.Substring(i, hexSize), hexBase);
            }

            return bytes;
        }
    }
}
