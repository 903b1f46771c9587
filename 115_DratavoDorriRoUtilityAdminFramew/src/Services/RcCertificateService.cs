using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services;

/// <summary>
/// Provides functionalities to update Remote Control (RC) certificates from MobiControl (MC) sources to the RC database.
/// </summary>
public class RcCertificateService
{
    /// <summary>
    /// The RC certificate of every MC connection listed in the XS database is copied into the RC
    /// database, encrypted with the RC key.
    /// </summary>
    private readonly string _xsConnectionString;
    private readonly string _rcConnectionString;
    private readonly string _mcConnectionString;
    private readonly string _xsDbServer;
    private readonly IEncryptionKey _rcEncryptionKey;

    /// <summary>
    /// Initializes an instance of the <see cref="RcCertificateService"/> class.
    /// </summary>
    /// <param name="xsConnectionString">The connection string to the XS database.</param>
    /// <param name="rcConnectionString">The connection string to the RC database.</param>
    /// <param name="mcConnectionString">The connection string to the MC database.</param>
    /// <param name="rcEncryptionKey">The key for encrypting the RC certificates.</param>
    public RcCertificateService(
        string xsConnectionString,
        string rcConnectionString,
        string mcConnectionString,
        IEncryptionKey rcEncryptionKey
    )
    {
        _xsConnectionString = xsConnectionString;
        _rcConnectionString = rcConnectionString;
        _mcConnectionString = mcConnectionString;
        _rcEncryptionKey = rcEncryptionKey;

        // The XS server name is worked out once here and used when building each MC connection
        // string.
        _xsDbServer = MobiControlDorriroDataProvider.GetDbServer(xsConnectionString);
    }

    /// <summary>
    /// Asynchronously updates RC certificates from MC sources to the RC database.
    /// </summary>
    /// <returns>A task that represents the update operation.</returns>
    /// <exception cref="Exception">
    /// Throws when there are no MC connections available, or when any database operations fails for any
    /// MC connections.
    /// </exception>
    public async Task UpdateRcCertificates()
    {
        var mcConnections = await new McConnectionsDataProvider(_xsConnectionString).GetAllAsync()!;
        // An empty connection list counts as an error rather than a no-op, so the caller always
        // learns that nothing was updated.
        if (!mcConnections!.Any())
        {
            throw new Exception(
                string.Format(CultureInfo.CurrentCulture, Resources.RefreshRcCertificate_Error_McConnectionsNotFound)
                );
        }
        else
        {
            List<McConnectionsData> connectionsWithSavedPassword = mcConnections!.ToList();
            foreach (McConnectionsData connection in connectionsWithSavedPassword)
            {
                // A default connection that has a user but no stored password borrows the password
                // from the configured MC connection string. Only the in-memory copy is changed.
                if (connection.IsDefault && !string.IsNullOrEmpty(connection.DbUser) && string.IsNullOrEmpty(connection.DbPwd))
                {
                    var mcDbConnectionStringBuilder = new SqlConnectionStringBuilder(_mcConnectionString);
                    connection.DbPwd = mcDbConnectionStringBuilder.Password;
                }
            }

            // All connections run in parallel, and one failure does not cancel the rest.
            var tasks = connectionsWithSavedPassword.Select(UpdateRcCertificateTask);
            var allTasks = Task.WhenAll(tasks);

            try
            {
                await allTasks;
            }
            catch (Exception ex)
            {
                // Every failure message is joined with newlines, one per failed connection. If
                // WhenAll left no aggregate, the caught exception's message is used instead.
                var aggregatedErrorMessages = allTasks.Exception?.InnerExceptions
                    .Select(e => e.Message);
                string aggregatedMessage = aggregatedErrorMessages != null
                    ? string.Join("\n", aggregatedErrorMessages)
                    : ex.Message;
                throw new Exception(aggregatedMessage);
            }
        }
    }

    /// <summary>
    /// Returns a task to update RC certificate from a MC source to the RC database for a given MC connection.
    /// </summary>
    /// <param name="connection">The connection to the MC database to get the certificates from.</param>
    /// <returns>Returns a task representing the process.</returns>
    private Task UpdateRcCertificateTask(McConnectionsData connection)
    {
        // Task.Run keeps any synchronous part of the database work off the caller's thread.
        return Task.Run(async () => await UpdateRcCertificate(connection));
    }

    /// <summary>
    /// Asynchronously updates RC certificate from a MC source to the RC database for a given MC connection.
    /// </summary>
    /// <param name="mcConnection">The connection to the MC database to get the certificates from.</param>
    /// <returns>A task that represents the update operation.</returns>
    /// <exception cref="Exception">
    /// Throws when any database operation fails for the given MC connection.
    /// </exception>
    private async Task UpdateRcCertificate(McConnectionsData mcConnection)
    {
        try
        {
            var mcCertificate =
                await GetRcCertificate(MobiControlDorriroDataProvider.BuildMcDbConnectionString(mcConnection, _xsDbServer));
            await EncryptAndWriteRcCertificate(_rcConnectionString, mcConnection.Id, mcCertificate);
        }
        catch (Exception ex)
        {
            // Each error is prefixed with the connection name so the joined message shows which
            // connection failed.
            throw new Exception($"{mcConnection.ConnectionName}: {ex.Message}");
        }
    }

    /// <summary>
    /// Asynchronously reads a MC certificate from the MC database.
    /// </summary>
    /// <param name="connectionString">The connection string to the MC database to get the MC certificate from.</param>
    /// <returns>A task with the output of the method.</returns>
    /// <exception cref="Exception">
    /// Throws when there are any database operations fails for given MC connections.
    /// </exception>
    private static async Task<MobiControlCertificateData> GetRcCertificate(string connectionString)
    {
        try
        {
            var certData = await MobiControlCertificateDataProvider.GetRcCertificateAsync(connectionString);
            if (certData == null)
            {
                // A missing certificate is thrown here and then wrapped by the catch below, so it
                // reaches the caller with the "failed to read" wording.
                throw new Exception(Resources.RefreshRcCertificate_Error_RcCertNotFound);
            }

            return certData!;
        }
        catch (Exception ex)
        {
            throw new Exception(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.RefreshRcCertificate_Error_FailedToReadRcCertificateFromMcDb,
                    ex.Message
                )
            );
        }
    }

    /// <summary>
    /// Asynchronously encrypts and writes a MC certificate to the RC database.
    /// </summary>
    /// <param name="connectionString">The connection string to the RC database to write RC certificates to.</param>
    /// <param name="connectionId">The unique identifier of a MC connection.</param>
    /// <param name="rcCertificate">The MC certificate to encrypt then write to the RC database.</param>
    /// <returns>A task that represents the update operation.</returns>
    /// <exception cref="Exception">
    /// Throws when there are any database operations fails for given MC connections.
    /// </exception>
    private async Task EncryptAndWriteRcCertificate(
        string connectionString,
        int connectionId,
        MobiControlCertificateData rcCertificate
    )
    {
        try
        {
            // Certificate and key are encrypted separately with the same key before anything is
            // written, so a failed encryption writes nothing.
            var encryptedCertData = _rcEncryptionKey.Encrypt(rcCertificate.CertData);
            var encryptedCertKey = _rcEncryptionKey.Encrypt(rcCertificate.KeyData);

            var rcCertificateProvider = new RcCertificateDataProvider(connectionString);
            // Upsert is keyed on the MC connection id, which means running again replaces the row
            // and does not add a new one.
            await rcCertificateProvider.UpsertAsync(connectionId, encryptedCertData, encryptedCertKey);
        }
        catch (Exception ex)
        {
            throw new Exception(
                string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.RefreshRcCertificate_Error_FailedToWriteRcCertificateToRcDb,
                    ex.Message
                )
            );
        }
    }
}
