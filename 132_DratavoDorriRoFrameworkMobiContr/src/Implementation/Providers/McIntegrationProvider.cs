/*
 * Reads and writes integration data in an MC SQL Server database, using a connection string passed
 * to each call. Every public method opens its own SqlConnection, runs fixed SQL against the
 * dbo.Settings and dbo.ApiClient tables, and closes it, so calls share no state beyond the class
 * constants. GetMcIntegrationInfoAsync reads a certificate, a key and a version, then inserts an
 * API client row in a transaction and returns them with the new row id.
 * UpdateMcAssociationInfoAsync upserts four named settings, and CleanUpMcIntegrationInfoAsync
 * deletes client rows by ClientId and blanks those same four settings. The remaining methods read
 * single settings or delete one client by id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Properties;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    [ExcludeFromCodeCoverage]
    public class McIntegrationProvider : IMcIntegrationProvider
    {
        /// <summary>
        /// Threshold for choosing the provider id. Version comparison goes component by component,
        /// so "2024.1" and "2024.0.0" qualify and "2023.9.9" does not. "2024.0" also falls short,
        /// because its missing build component counts as -1, which is below 0.
        /// </summary>
        private static readonly Version OldestVersionSupportingUmbrellaCert = new Version(2024, 0, 0);
        /// <summary>
        /// These are the two values written to the ApiClientTypeId column of the inserted client.
        /// Which one is used depends on the SharedFileVersion setting.
        /// </summary>
        private const int IdentifyProviderId = 4;
        private const int WebRemoteProviderId = 1;

        /// <summary>
        /// Validates the three required inputs, then, on one open connection, reads the certificate
        /// pair, reads the version and inserts the API client. It returns the filled model, or null
        /// when the insert yields no id row. It throws NotFoundException when the id is not
        /// positive or the certificate or key is missing. saAccessUri is not checked here.
        /// </summary>
        public async Task<McClientIntegrationModel> GetMcIntegrationInfoAsync(string connectionString, string clientId, string clientSecretHash, string saAccessUri)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }

            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId), Resources.No_MC_Client_identifier_specified);
            }

            if (string.IsNullOrEmpty(clientSecretHash))
            {
                throw new ArgumentNullException(nameof(clientSecretHash), Resources.No_MC_Client_secret_hash_specified);
            }

            McClientIntegrationModel result = null;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                string certificateData = null;
                string keyData = null;
                string mcVersion = null;
                await connection.OpenAsync();
                // Takes the certificate of type 3 whose issuer id equals the SSLRootCA setting
                // value, reading only the first matching row. With no match, both values stay null
                // and the NotFoundException branch is taken once the client id is read. A NULL in
                // either column makes GetString throw.
                string commandText = "SELECT [CertData], [KeyData] FROM [dbo].[SystemCert] WHERE [CertType] = 3 AND [IssuerCertId] = (SELECT [Data] FROM [dbo].[Settings] WHERE [Name] = 'SSLRootCA')";
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            certificateData = reader.GetString(0);
                            keyData = reader.GetString(1);
                        }
                        reader.Close();
                    }
                }

                // Any failure while reading the version is swallowed and leaves mcVersion null,
                // which selects WebRemoteProviderId. A NULL Data value fails GetString and ends up
                // the same way.
                try
                {
                    commandText = "SELECT Data FROM [dbo].[Settings] WHERE Name = 'SharedFileVersion'";
                    using (SqlCommand command = new SqlCommand(commandText, connection))
                    {
                        using (SqlDataReader reader = await command.ExecuteReaderAsync())
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();
                                mcVersion = reader.GetString(0);
                            }

                            reader.Close();
                        }
                    }
                }
                catch { }

                // Example: "2024.2.0" parses and is at least 2024.0.0, which gives 4. A null,
                // unparsable or "2023.5" value gives 1.
                int mcProviderId = mcVersion != null && Version.TryParse(mcVersion, out Version mcVersionParsed) && mcVersionParsed >= OldestVersionSupportingUmbrellaCert
                    ? IdentifyProviderId
                    : WebRemoteProviderId;

                // Only mcProviderId is interpolated, and it is always one of two integer
                // constants. Caller-supplied values go through parameters. The name is
                // "ValraNix-" plus the client id, and the redirect is the access URI with
                // "/account/mobicontrol/callback" appended.
                commandText = "INSERT [dbo].[ApiClient]([Name], [ClientId], [IsConfidential], [ClientSecretHash], [Scope], [RedirectUri], [IsPasswordGrantAllowed], [ApiClientTypeId], [AllowedGrantTypes]) OUTPUT [Inserted].[Id] " +
                              $"VALUES('ValraNix-'+@ClientID, @ClientID, 1, @ClientSecretHash, '', @SA_SERVER_URL+'{"/account/mobicontrol/callback"}', '1', '{mcProviderId}', '7')";
                // SqlClient requires a command on a connection with a pending local transaction to
                // be bound to that transaction, so the same object is passed to the command.
                // Commit is reached only when the reader block finishes without an exception.
                using (SqlTransaction transaction = connection.BeginTransaction())
                using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
                {
                    // The parameters are added without a size, so SqlClient sizes each NVarChar
                    // from its value. @ClientID appears twice in the statement, once in the name
                    // and once in the ClientId column.
                    command.Parameters.Add("@SA_SERVER_URL", System.Data.SqlDbType.NVarChar);
                    command.Parameters["@SA_SERVER_URL"].Value = saAccessUri;
                    command.Parameters.Add("@ClientSecretHash", System.Data.SqlDbType.NVarChar);
                    command.Parameters["@ClientSecretHash"].Value = clientSecretHash;
                    command.Parameters.Add("@ClientID", System.Data.SqlDbType.NVarChar);
                    command.Parameters["@ClientID"].Value = clientId;
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // OUTPUT Inserted.Id returns one row per inserted row. When no row comes
                        // back, result stays null and the transaction is still committed.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            int mcApiClientId = reader.GetInt32(0);
                            // The client row has already been inserted when this check fails. A
                            // missing certificate or key still throws, and the uncommitted insert
                            // is rolled back.
                            if (mcApiClientId > 0 && !string.IsNullOrEmpty(certificateData) && !string.IsNullOrEmpty(keyData))
                            {
                                result = new McClientIntegrationModel {
                                    McApiClientId = mcApiClientId,
                                    RCCertificateData = certificateData,
                                    RCKeyData = keyData,
                                    McVersion = mcVersion
                                };
                            }
                            else
                            {
                                throw new NotFoundException("No MC API Client values was found.");
                            }
                        }

                        reader.Close();
                    }
                    transaction.Commit();
                }

                connection.Close();
            }

            return result;
        }

        /// <summary>
        /// Writes four named settings with one command, changing only the parameter values between
        /// executions, and sums the affected row counts. Unlike the suffix, saAccessUri, saVersion
        /// and dorriroChatSettings are not validated.
        /// </summary>
        public async Task UpdateMcAssociationInfoAsync(string connectionString, string saAccessUrlSuffix, string saAccessUri, string saVersion, string dorriroChatSettings)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }

            if (string.IsNullOrEmpty(saAccessUrlSuffix))
            {
                throw new ArgumentNullException(nameof(saAccessUrlSuffix), Resources.No_ValraNix_URL_suffix_specified);
            }

            int result = 0;

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                // Upserts by name: it inserts the row when the name is absent and otherwise
                // updates its Data. Repeating the call overwrites the previous values.
                string commandText = "IF NOT EXISTS (SELECT * FROM [dbo].[Settings] WHERE [Name] = @PARAM_NAME) INSERT [dbo].[Settings]([Name], [Data]) VALUES(@PARAM_NAME, @PARAM_VALUE) " +
                                     "ELSE UPDATE [dbo].[Settings] SET [Data] = @PARAM_VALUE WHERE [Name] = @PARAM_NAME";
                using (var command = new SqlCommand(commandText, connection))
                {
                    // SA URL
                    command.Parameters.Add("@PARAM_NAME", System.Data.SqlDbType.NVarChar);
                    command.Parameters.Add("@PARAM_VALUE", System.Data.SqlDbType.NVarChar);
                    command.Parameters["@PARAM_NAME"].Value = "HelpDeskUrl";
                    command.Parameters["@PARAM_VALUE"].Value = saAccessUri;
                    // Each execution adds its affected row count, so the total is 4 when every
                    // upsert touches one row. ExecuteNonQueryAsync reports -1 when the server
                    // returns no row count, which lowers the total.
                    result += await command.ExecuteNonQueryAsync();

                    // SA URL suffix
                    command.Parameters["@PARAM_NAME"].Value = "HelpdeskUrlSuffix";
                    command.Parameters["@PARAM_VALUE"].Value = saAccessUrlSuffix;
                    result += await command.ExecuteNonQueryAsync();

                    // SA Version
                    command.Parameters["@PARAM_NAME"].Value = "HelpDeskVersion";
                    command.Parameters["@PARAM_VALUE"].Value = saVersion;
                    result += await command.ExecuteNonQueryAsync();

                    // SA Chat Setting
                    command.Parameters["@PARAM_NAME"].Value = "DorriRo.ChatSettings";
                    command.Parameters["@PARAM_VALUE"].Value = dorriroChatSettings;
                    result += await command.ExecuteNonQueryAsync();
                }

                connection.Close();
            }

            // Throws only when the summed count is zero or less, so one upsert that reports a row
            // among the four is enough to pass.
            if (result <= 0)
            {
                throw new NotFoundException("No values was updated in MC database.");
            }
        }

        /// <summary>
        /// Deletes the ApiClient row with the given Id, the same column that
        /// GetMcIntegrationInfoAsync reads back through OUTPUT. It throws NotFoundException when
        /// nothing was deleted, for example for an id already removed.
        /// </summary>
        public async Task DeleteMcIntegrationInfoAsync(string connectionString, int apiClientId)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }
            int result = 0;

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();
                string commandText = "DELETE FROM [dbo].[ApiClient] WHERE [Id] = @PARAM_VALUE;";

                using (var command = new SqlCommand(commandText, connection))
                {
                    command.Parameters.Add("@PARAM_VALUE", System.Data.SqlDbType.Int);
                    command.Parameters["@PARAM_VALUE"].Value = apiClientId;
                    result += await command.ExecuteNonQueryAsync();
                }

                connection.Close();
            }

            if (result <= 0)
            {
                throw new NotFoundException("No values was deleted from MC database.");
            }
        }

        /// <summary>
        /// Removes every ApiClient row with the given ClientId and clears the four settings that
        /// UpdateMcAssociationInfoAsync writes. Neither step checks row counts, so nothing is
        /// reported when no rows match. The two statements run without a transaction, so a failing
        /// update leaves the deletion in place.
        /// </summary>
        public async Task CleanUpMcIntegrationInfoAsync(string connectionString, string clientId)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();

                string commandText = "DELETE FROM [dbo].[ApiClient] WHERE [ClientId] = @PARAM_VALUE;";
                using (var command = new SqlCommand(commandText, connection))
                {
                    command.Parameters.AddWithValue("@PARAM_VALUE", clientId);
                    await command.ExecuteNonQueryAsync();
                }

                // Sets Data to an empty string rather than deleting the rows. Names that have no
                // row stay absent.
                commandText = "UPDATE [dbo].[Settings] SET Data='' WHERE [Name] = 'HelpDeskUrl' OR [Name] = 'HelpdeskUrlSuffix' OR [Name] = 'HelpDeskVersion' OR [Name] = 'DorriRo.ChatSettings'";
                using (var command = new SqlCommand(commandText, connection))
                {
                    await command.ExecuteNonQueryAsync();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Reads two settings with ExecuteScalarAsync, which yields null when no row matches, and
        /// the string cast then gives null. A NULL Data value arrives as DBNull instead, and the
        /// cast throws InvalidCastException.
        /// </summary>
        public async Task<(string registrationCode, string installationId)> GetMcInstallationDetailsAsync(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                string registrationCode;
                string installationId = null;

                await connection.OpenAsync();
                string commandText = "SELECT Data FROM [dbo].[Settings] WHERE Name = 'regcode'";
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    object data = await command.ExecuteScalarAsync();
                    registrationCode = (string)data;
                }

                commandText = "SELECT Data FROM [dbo].[Settings] WHERE Name = 'InstallationID'";
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    installationId = (string)await command.ExecuteScalarAsync();
                }

                connection.Close();
                return (registrationCode, installationId);
            }
        }

        /// <summary>
        /// Returns the HelpDeskUrl setting written by UpdateMcAssociationInfoAsync, whatever the
        /// local variable is called. It returns null when the row is absent, and a NULL Data value
        /// makes the cast throw.
        /// </summary>
        public async Task<string> GetHelpDeskUrlAsync(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), Resources.No_connection_string_to_MC_database_specified);
            }

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();

                string commandText = "SELECT Data FROM dbo.Settings WHERE Name = 'HelpDeskUrl'";
                string saUrlSuffix;

                using (var command = new SqlCommand(commandText, connection))
                {
                    saUrlSuffix = (string)await command.ExecuteScalarAsync();
                }

                connection.Close();

                return saUrlSuffix;
            }
        }
    }
}
