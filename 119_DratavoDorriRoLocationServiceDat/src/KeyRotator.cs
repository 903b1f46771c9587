/*
 * Rotates the Always Encrypted keys that protect stored credential secrets, and reads the
 * certificates involved. The public RotateKey reads the current key names through GetKeysInfo. It
 * then creates a new column master key and a new column encryption key under it. Next it copies
 * every secret into a temp table encrypted with the new key and swaps that table in. Finally it
 * updates the certificate rows and drops the old master key. Every database call opens its own
 * connection from ConnectionString, which has column encryption enabled, so the driver decrypts
 * secrets on read and encrypts them on write while they are copied.
 */
using System.Data;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.DorriRo.LocationService.Database.Migration.Scripts.v2024_01_00;

namespace Dratavo.DorriRo.LocationService.Database.Migration.Engine;

/// <summary>
/// Class <c>KeyRotator</c> was made to manage Rotate Key when Security is breached of a Master Key.
/// </summary>
public sealed class KeyRotator
{
    /// <summary>
    /// Passed to the key-info and certificate scripts to find which keys protect this column;
    /// ColumnName is also reused as the Secret parameter name in the insert scripts.
    /// </summary>
    private const string TableName = "DataProviderCredentials";
    private const string ColumnName = "Secret";
    private readonly ILogger<KeyRotator> _logger;
    /// <summary>
    /// Holds the caller's string with Column Encryption Setting forced to Enabled, so Secret values
    /// read through it arrive as plaintext.
    /// </summary>
    private string ConnectionString { get; }

    /// <param name="connectionString"> The connection string used to connect to the database.</param>
    /// <param name="logger"> A generic interface for logging where T indicates the type of the class in which the logger is used.</param>
    private KeyRotator(string connectionString, ILogger<KeyRotator>? logger)
    {
        // Must run before SetAlwaysEncrypted below, because that method logs through _logger when
        // the connection string cannot be parsed.
        _logger = logger ?? NullLogger<KeyRotator>.Instance;
        ConnectionString = SetAlwaysEncrypted(connectionString);
    }

    public static KeyRotator CreateInstance(string connectionString, ILogger<KeyRotator> logger)
    {
        return new KeyRotator(connectionString, logger);
    }

    /// <summary>
    /// Without a logger, connection string errors go to the no-op logger and are not reported.
    /// </summary>
    public static KeyRotator CreateInstance(string connectionString)
    {
        return new KeyRotator(connectionString, null);
    }

    /// <summary>
    /// Description: This method refers to the private method "<c>RotateKey</c>" with multiple parameters.
    /// This method requires a string value for the new key, regarding the key store provided on <c>LocationService:AlwaysEncryptedKeyStore</c> this value
    /// must be:
    /// <list type="bullet">
    ///   <item>
    ///       <term>AzureVaultProvider</term> URI key (https://name.vault.azure.net/keys/key-name/key-version) responsible for rotating
    ///   </item>
    ///   <item>
    ///     <term>CurrentUser/My</term>
    ///       Thumbprint to be rotated
    ///   </item>
    ///   <item>
    ///     <term>CurrentUser/My</term>
    ///       Certificate to be rotated, if KeyStore for <c>LocationService:AlwaysEncryptedKeyStore</c> is CNG.
    ///   </item>
    /// </list>
    ///
    /// Signature: <c>public async Task RotateKey(string newKeyPath, bool saveCertificateToDatabase)</c>.
    /// </summary>
    /// <param name="newKeyPath"> String new key store used to rotate all Data Provider Credentials values. </param>
    /// <param name="saveCertificateToDatabase">Boolean to indicate if the certificate should be saved to the database.</param>
    public async Task RotateKey(string newKeyPath, bool saveCertificateToDatabase)
    {
        // The key path returned by GetKeysInfo is discarded, because the new path comes from the
        // caller; Single inside GetKeysInfo throws unless exactly one row is returned.
        var (columnEncryptionKeyName, masterKeyName, keyStore, _) = await GetKeysInfo().ConfigureAwait(false);
        await RotateKey(keyStore, masterKeyName, columnEncryptionKeyName, newKeyPath, saveCertificateToDatabase);
    }

    /// <summary>
    /// Retrieves the current encryption certificate used to encrypt the Data Provider Secrets.
    /// </summary>
    public async Task<X509Certificate2> GetCurrentEncryptionCertificate()
    {
        var script = GetScript("GetCurrentEncryptionCertificate.sql");
        var sqlParams = new[]
        {
            new SqlParameter("@prm_TableName", SqlDbType.NVarChar) { Value = TableName },
            new SqlParameter("@prm_ColumnName", SqlDbType.NVarChar) { Value = ColumnName }
        };

        // SingleOrDefault throws if the script returns several rows, and zero rows becomes this
        // InvalidOperationException; the thumbprint is then searched in LocalMachine before
        // CurrentUser.
        var thumbprint = (await QueryAsync(script, record => (string)record[0], sqlParams).ConfigureAwait(false)).SingleOrDefault() ?? throw new InvalidOperationException("CurrentEncryptionCertificate cannot be null");
        return GetCertificateByThumbprint(thumbprint);
    }

    /// <summary>
    /// Retrieves the certificate that is stored in the database used for Secret decryption.
    /// </summary>
    public async Task<X509Certificate2> GetStoredEncryptionCertificate()
    {
        var script = GetScript("GetStoredEncryptionCertificate.sql");
        // The stored text is the base64 PFX written by AddCertificateToDatabase; text that is not
        // valid base64 makes FromBase64String throw.
        var certData = (await QueryAsync(script, record => (string)record[0]).ConfigureAwait(false)).SingleOrDefault() ?? throw new InvalidOperationException("StoredEncryptionCertificate cannot be null");
        return new X509Certificate2(Convert.FromBase64String(certData));
    }

    private async Task RotateKey(string keyStore, string oldKeyName, string oldColumnEncryptionKey, string newKeyPath, bool saveCertificateToDatabase)
    {
        // The steps run in order. The new master key must exist before a column encryption key can
        // be encrypted under it. The old master key is dropped last, once the old column
        // encryption key that referenced it has been dropped.
        var newMasterKeyName = await CreateMasterKey(keyStore, newKeyPath);
        await RotateColumnEncryptionKey(oldColumnEncryptionKey, newKeyPath, newMasterKeyName);
        await ReplaceCertificateInDatabase(newKeyPath, saveCertificateToDatabase);
        await DeleteMasterKey(oldKeyName);
    }

    private async Task ReplaceCertificateInDatabase(string newKeyPath, bool saveCertificateToDatabase)
    {
        // Runs whatever the flag is, so with saveCertificateToDatabase false no row of this usage
        // type is left with status 1.
        await DisableCertificateInDatabase();
        if (saveCertificateToDatabase)
        {
            await AddCertificateToDatabase(newKeyPath);
        }
    }

    private async Task DisableCertificateInDatabase()
    {
        const string script = @"   UPDATE [Certificates] 
      SET CertificateStatus = 0 
    WHERE CertificateUsageType = 2 
      AND CertificateStatus = 1;";
        await ExecuteNonQuery(script);
    }

    private async Task AddCertificateToDatabase(string keyPath)
    {
        // Expects Location/StoreName/Thumbprint, e.g. "CurrentUser/My/<thumbprint>" gives
        // StoreLocation.CurrentUser, StoreName.My, and the third part as thumbprint; enum parsing
        // ignores case.
        var pathParts = keyPath.Split('/');
        if (!Enum.TryParse<StoreLocation>(pathParts[0], true, out var location) || !Enum.TryParse<StoreName>(pathParts[1], true, out var name))
        {
            throw new InvalidOperationException("Invalid key path. Cannot store certificate to database.");
        }

        using var store = new X509Store(name, location);
        store.Open(OpenFlags.ReadOnly);
        // validOnly is false, so expired or untrusted certificates still match; indexing [0]
        // throws when nothing matches.
        var cert = store.Certificates.Find(X509FindType.FindByThumbprint, pathParts[2], false)[0];

        var sqlParams = new[]
        {
            new SqlParameter("Certificate", SqlDbType.NVarChar) { Value = Convert.ToBase64String(cert.Export(X509ContentType.Pfx)) },
            new SqlParameter("StartDate", SqlDbType.DateTime) { Value = cert.NotBefore },
            new SqlParameter("EndDate", SqlDbType.DateTime) { Value = cert.NotAfter },
        };

        var script = GetScript("InsertCertificate.sql");
        await ExecuteNonQuery(script, sqlParams);
    }

    private static X509Certificate2 GetCertificateByThumbprint(string thumbprint)
    {
        // CurrentUser is searched only when LocalMachine has no match.
        return GetCertificateByThumbprint(thumbprint, StoreLocation.LocalMachine) ?? GetCertificateByThumbprint(thumbprint, StoreLocation.CurrentUser)!;
    }

    private static X509Certificate2? GetCertificateByThumbprint(string thumbprint, StoreLocation storeLocation)
    {
        using var store = new X509Store(StoreName.My, storeLocation);
        store.Open(OpenFlags.ReadOnly);
        // Only the My store at the given location is searched; validOnly false keeps expired
        // certificates.
        X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
        return certificates.Count > 0 ? certificates[0] : null;
    }

    private Task DeleteMasterKey(string masterKeyName)
    {
        // Each ']' is doubled so the name stays inside its brackets, e.g. "a]b" becomes [a]]b].
        var script = $"DROP COLUMN MASTER KEY [{SqlNameEscape(masterKeyName)}];";
        return ExecuteNonQuery(script);
    }

    private async Task RotateColumnEncryptionKey(string oldColumnEncryptionKey, string newMasterKeyPath, string newMasterKeyName)
    {
        // Keeps the text before the first underscore, so a name like Base_<timestamp> yields Base,
        // and the new key gets a fresh timestamp suffix.
        var baseName = oldColumnEncryptionKey.Split('_')[0];
        var newEncryptionKey = await CreateColumnEncryptionKey(newMasterKeyPath, newMasterKeyName, baseName);
        // Secrets are copied under the new key and the tables swapped before the old key is
        // dropped, because a key still used by a column cannot be dropped.
        await CreateTempTableWithValues(newEncryptionKey);
        await DropAndRenameTable();
        await DropColumnEncryptionKey(oldColumnEncryptionKey);
    }

    private async Task<List<RotatorRecordCredential>> GetCurrentDataProviderValues()
    {
        const string script = @"    SELECT [Secret], 
           [DataProviderCredentialDetailId] 
      FROM [dbo].[DataProviderCredentials]";
        // Read through the encryption-enabled connection, so Secret is plaintext here; a null or
        // DBNull secret becomes an empty string, while a DBNull id fails the Guid cast.
        return await QueryAsync(script, record => new RotatorRecordCredential
        {
            Secret = Convert.ToString(record[0], CultureInfo.InvariantCulture) ?? string.Empty,
            RecordId = (Guid)record[1]
        });
    }

    private async Task<List<RotatorRecordCredential>> GetCurrentCameraValues()
    {
        const string script = @"    SELECT [Secret],
           [CameraConnectionId]
      FROM [dbo].[CameraCredentials]";
        return await QueryAsync(script, record => new RotatorRecordCredential
        {
            Secret = Convert.ToString(record[0], CultureInfo.InvariantCulture) ?? string.Empty,
            RecordId = (Guid)record[1]
        });
    }

    private Task DropColumnEncryptionKey(string encryptionKey)
    {
        // Same bracket escaping as DeleteMasterKey.
        var script = $"DROP COLUMN ENCRYPTION KEY [{SqlNameEscape(encryptionKey)}]";
        return ExecuteNonQuery(script);
    }

    private async Task DropAndRenameTable()
    {
        var script = GetScript("DropAndRenameTable.sql");
        await ExecuteNonQuery(script);
    }

    private async Task CreateTempTableWithValues(string columnEncryptionKey)
    {
        var variables = new Dictionary<string, string>
        {
            { "columnEncryptionKey", SqlNameEscape(columnEncryptionKey) },
        };

        // The key name is escaped before ScriptReader substitutes it into CreateTempTable.sql.
        var script = GetScript("CreateTempTable.sql", variables);
        await ExecuteNonQuery(script).ConfigureAwait(false);

        // Both tables are copied at the same time, each insert on its own connection from
        // ExecuteNonQuery.
        await Task.WhenAll(InsertDataProviderCredentials(), InsertCameraCredentials());
    }

    private async Task<string> CreateColumnEncryptionKey(string masterKeyPath, string masterKeyName, string baseName)
    {
        // The new key material is encrypted with the master key found at masterKeyPath.
        var encryptedKey = AlwaysEncryptedMigration.GenerateEncryptedKey(masterKeyPath);
        // Base name plus UTC time to the second, e.g. "Cek" becomes "Cek_" followed by twelve
        // yyMMddHHmmss digits; two rotations in the same second give the same name.
        var newEncryptionKeyName = string.Format("{0}_{1:yyMMddHHmmss}", baseName, DateTime.UtcNow);
        var script = AlwaysEncryptedMigration.GetCreateColumnEncryptionKeyScript(newEncryptionKeyName, masterKeyName, encryptedKey);
        await ExecuteNonQuery(script).ConfigureAwait(false);
        return newEncryptionKeyName;
    }

    private async Task<string> CreateMasterKey(string keyStore, string keyPath)
    {
        // The UTC timestamp suffix gives each rotation a distinct master key name, down to the
        // second.
        var newMasterKeyName = string.Format("LocationServiceMasterKey_{0:yyMMddHHmmss}", DateTime.UtcNow);
        var query = AlwaysEncryptedMigration.GetCreateMasterKeyScript(newMasterKeyName, keyStore, keyPath);
        await ExecuteNonQuery(query).ConfigureAwait(false);
        return newMasterKeyName;
    }

    private async Task<(string EncryptionKeyName, string MasterKeyName, string KeyStore, string KeyPath)> GetKeysInfo()
    {
        var script = GetScript("GetKeysInfo.sql");
        var sqlParams = new[]
        {
            new SqlParameter("@prm_TableName", SqlDbType.NVarChar) { Value = TableName },
            new SqlParameter("@prm_ColumnName", SqlDbType.NVarChar) { Value = ColumnName }
        };

        if (script == null)
        {
            throw new InvalidOperationException("GetKeysInfo script cannot be null.");
        }

        // Each of the four columns is cast to string, so a DBNull value throws
        // InvalidCastException; Single throws unless exactly one key row matches.
        return (await QueryAsync(script, record => ((string encKeyName, string master, string storeProvider, string keyPath))(record[0], record[1], record[2], record[3]), sqlParams).ConfigureAwait(false)).Single();
    }

    /// <summary>
    /// Each call opens and disposes its own connection, so the parallel calls started by
    /// Task.WhenAll never share one; all rows are read into the list before the connection closes.
    /// </summary>
    private async Task<List<T>> QueryAsync<T>(string script, Func<IDataRecord, T> transformation, params SqlParameter[] parameters)
    {
        using var connection = new SqlConnection(ConnectionString);
        await connection.OpenAsync().ConfigureAwait(false);
        using var command = new SqlCommand(script, connection);
        command.Parameters.AddRange(parameters);
        using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);

        var results = new List<T>();
        while (reader.Read())
        {
            var result = transformation(reader);
            results.Add(result);
        }

        return results;
    }

    private async Task ExecuteNonQuery(string script, params SqlParameter[] parameters)
    {
        using var connection = new SqlConnection(ConnectionString);
        await connection.OpenAsync().ConfigureAwait(false);
        using var command = new SqlCommand(script, connection);
        command.Parameters.AddRange(parameters);
        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Both branches only set the encryption option; every other setting in the string is kept as
    /// given.
    /// </summary>
    private string SetAlwaysEncrypted(string connectionString, bool enable = true)
    {
        try
        {
            var connectionBuilder = new SqlConnectionStringBuilder(connectionString)
            {
                ColumnEncryptionSetting = enable
                    ? SqlConnectionColumnEncryptionSetting.Enabled
                    : SqlConnectionColumnEncryptionSetting.Disabled,
            };

            return connectionBuilder.ToString();
        }
        catch (ArgumentException e)
        {
            // The invalid string is returned unchanged, so the error shows up later when a
            // connection opens, and that connection has no encryption setting.
            _logger.LogError(e, "Connection String is invalid.");
            return connectionString;
        }
    }

    private static string GetScript(string fileName, IDictionary<string, string>? variables = null)
    {
        // Scripts are embedded resources under the KeyRotation folder, found by this full resource
        // name.
        var name = $"Dratavo.DorriRo.LocationService.Database.Migration.Scripts.KeyRotation.{fileName}";
        var script = ScriptReader.ReadResource(name, variables);
        // A missing resource, or one with only whitespace, becomes an InvalidOperationException
        // that names the file.
        if (string.IsNullOrWhiteSpace(script)) throw new InvalidOperationException($"Could not find script {fileName}");
        return script;
    }

    private static string SqlNameEscape(string sqlName)
    {
        return sqlName.Replace("]", "]]");
    }

    private async Task InsertDataProviderCredentials()
    {
        var dataProviderCredentials = await GetCurrentDataProviderValues();
        var insertDataProviderQuery = GetScript("InsertDataProviderCredential.sql");

        // One insert is built per row and all are started together, so a table with N rows opens
        // up to N connections at once.
        var tasks = dataProviderCredentials.Select(
            credential => new SqlParameter[]
            {
                new(ColumnName, SqlDbType.NVarChar) { Value = credential.Secret },
                new("DataProviderCredentialDetailId", SqlDbType.UniqueIdentifier) { Value = credential.RecordId },
            }).Select(sqlParams => ExecuteNonQuery(insertDataProviderQuery, sqlParams));

        await Task.WhenAll(tasks);
    }

    private async Task InsertCameraCredentials()
    {
        var cameraCredentials = await GetCurrentCameraValues();
        var insertCameraQuery = GetScript("InsertCameraCredential.sql");

        var tasks = cameraCredentials.Select(
            credential => new SqlParameter[]
            {
                new(ColumnName, SqlDbType.NVarChar) { Value = credential.Secret },
                new("CameraConnectionId", SqlDbType.UniqueIdentifier) { Value = credential.RecordId },
            }).Select(sqlParams => ExecuteNonQuery(insertCameraQuery, sqlParams));

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Holds one row's plaintext secret and the id used to write it back into the new table.
    /// </summary>
    private sealed record RotatorRecordCredential
    {
        public string Secret { get; set; } = string.Empty;

        public Guid RecordId { get; set; }
    }
}
