/*
 * Obtains, stores and checks the TLS client certificate used to connect to Deployment Service (DS)
 * servers. UpdateCertificate checks the default MC connection's version, authenticates
 * _mcPublicService with a password token, generates an RSA key and CSR, has the service sign it,
 * and saves the certificate and private key encrypted as hex through the data provider.
 * GetCertificate and TestCertificate read that stored format back through
 * DecryptClientCertificate, which rejects records whose thumbprint or expiry disagree with the
 * decrypted certificate. Testing authenticates again, lists the DS servers, and connects and
 * registers to each in parallel over one shared comm environment, returning the addresses that
 * failed. Each path that calls _mcPublicService first runs SetMcAuthentication, because the token
 * is applied to the service's shared connection.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Enumerable = System.Linq.Enumerable;

using Microsoft.Extensions.Logging;

using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.Certificates;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.CommConnections.DsClient;

/// <summary>
/// The Deployment Service (DS) client-side certificate provider.
/// It requests a client certificate signed by MobiControl and stores it encrypted via the certificate data provider.
/// </summary>
public class DsClientCertificateProvider : IDsClientCertificateProvider
{
    // ReSharper disable once InconsistentNaming
#pragma warning disable IDE1006 // Naming Styles
    private static readonly Version s_firstSupportedDsCommunicationsVersion = new (2026, 1, 1);
#pragma warning restore IDE1006 // Naming Styles

    /// <summary>
    /// Used by both public TestCertificate overloads as the per-server connect timeout.
    /// </summary>
    private const int s_defaultCommConnectionTimeout = 10000; // milliseconds
    /// <summary>
    /// Key size for every generated client key, since UpdateCertificate passes it explicitly.
    /// </summary>
    private const int s_normalKeySize = 2048;
    /// <summary>
    /// Fallback port when a DS address has no port part or its port part does not parse as an
    /// integer.
    /// </summary>
    private const int s_defaultDsPort = 5494;
    private const string s_certificateSubject = "CN=DRATAVO DORRIRO";
    private const string s_tlsClientCertificateOid = "1.3.6.1.5.5.7.3.2"; // TLS client authentication

    /// <summary>
    /// The key below is fetched once in the constructor and is used for every encrypt and decrypt
    /// here. That covers the stored certificate and key, the stored service password, and
    /// converting connection data to its model.
    /// </summary>
    private readonly ILogger<DsClientCertificateProvider> _logger;
    private readonly IEncryptionKey _encryptionKey;
    private readonly IDsClientCertificateDataProvider _dsClientCertificateDataProvider;
    /// <summary>
    /// The three optional dependencies default to null but are dereferenced with ! on most paths,
    /// so any operation that reaches the MC service or settings needs them supplied.
    /// </summary>
    private readonly ISettingsDataProvider? _settingsDataProvider;
    private readonly IMcPublicService? _mcPublicService;
    private readonly IMcConnectionsDataProvider? _mcConnectionsDataProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DsClientCertificateProvider"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="encryptionManager">The settings encryption manager.</param>
    /// <param name="dsClientCertificateDataProvider">The Deployment Service (DS) client certificate data access.</param>
    /// <param name="settingsDataProvider">The settings data access.</param>
    /// <param name="mcConnectionsDataProvider">The MobiControl connection data access.</param>
    /// <param name="mcPublicService">The MobiControl public service client.</param>
    public DsClientCertificateProvider(
        ILogger<DsClientCertificateProvider> logger,
        IEncryptionManager encryptionManager,
        IDsClientCertificateDataProvider dsClientCertificateDataProvider,
        ISettingsDataProvider? settingsDataProvider = null,
        IMcConnectionsDataProvider? mcConnectionsDataProvider = null,
        IMcPublicService? mcPublicService = null)
    {
        _logger = logger;
        _encryptionKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.AesGcm256);
        _dsClientCertificateDataProvider = dsClientCertificateDataProvider;
        _settingsDataProvider = settingsDataProvider;
        _mcConnectionsDataProvider = mcConnectionsDataProvider;
        _mcPublicService = mcPublicService;
    }

    /// <inheritdoc/>
    public async Task<DsClientCertificateDetailsData> UpdateCertificate(bool autoUpdate, CancellationToken cancellationToken)
    {
        // Fetching and signing happen before the database write, so a communication or version
        // failure leaves the stored certificate untouched.
        var certificateData = await GetServerClientCertificateData(s_normalKeySize);
        certificateData.AutoUpdate = autoUpdate;
        try
        {
            // Any storage failure is logged and rethrown as DatabaseError carrying the original
            // message.
            await _dsClientCertificateDataProvider.AddOrUpdateMobiControlClientCertificate(certificateData, cancellationToken);
            return certificateData;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to update DS certificate in DB");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.DatabaseError, e.Message);
        }
    }

    /// <inheritdoc/>
    public async Task<X509Certificate2?> GetCertificate(CancellationToken cancellationToken)
    {
        DsClientCertificateDetailsData? certificateData;
        try
        {
            // A read failure is wrapped as DatabaseError, which keeps it apart from the null "not
            // stored yet" case below.
            certificateData = await _dsClientCertificateDataProvider.GetMobiControlClientCertificate(cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to read DS certificate from DB");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.DatabaseError, e.Message);
        }

        // A missing record is not an error: callers get null and only a warning is logged.
        if (certificateData is null)
        {
            _logger.LogWarning("DS certificate is missing in DB");
            return null;
        }

        // A record that exists but lacks either encrypted part is treated as corrupt rather than
        // absent.
        if (string.IsNullOrEmpty(certificateData.CertData) || string.IsNullOrEmpty(certificateData.KeyData))
        {
            _logger.LogError("DS certificate data is corrupted (missing data)");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.MissingCertificateDataInDb);
        }

        return DecryptClientCertificate(certificateData);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<string>> TestCertificate(DsClientCertificateDetailsData certificateData)
    {
        // Decryption runs first so that a record with bad encryption fails with
        // InvalidCertificateDataInDb before any network work; the decrypted certificate is
        // disposed once all servers have been tried.
        ArgumentNullException.ThrowIfNull(certificateData, nameof(certificateData));

        using var certificate = DecryptClientCertificate(certificateData); // sanity check on internal encryption
        return await TestCertificate(certificate, s_defaultCommConnectionTimeout);
    }

    /// <inheritdoc/>
    public async Task<IEnumerable<string>> TestCertificate(X509Certificate2 certificate)
    {
        return await TestCertificate(certificate, s_defaultCommConnectionTimeout);
    }

    /// <inheritdoc/>
    public bool CheckMobiControlVersion(bool noExceptions)
    {
        McConnectionsData? mcConnectionsData = null;
        try
        {
            // With a null provider the ! dereference throws here; the catch logs it, and the null
            // result below then throws or returns false depending on noExceptions.
            mcConnectionsData = _mcConnectionsDataProvider!.GetByIsDefault(true)
                .FirstOrDefault();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get MobiControl connection data");
        }

        if (mcConnectionsData is null)
        {
            _logger.LogError("Failed to get MobiControl connection data");
            if (!noExceptions)
            {
                throw new DsClientCertificateException(
                    DsClientCertificateException.DsClientCertificateError.MobiControlConnectionError,
                    "MobiControl connection data missing");
            }

            return false;
        }

        // Parsing is outside any catch, so a malformed McVersion throws even when noExceptions is
        // true. A version with fewer parts compares lower: for example "X.Y" is below X.Y.1
        // because a missing build counts as -1.
        var version = new Version(mcConnectionsData.McVersion);
        return version >= s_firstSupportedDsCommunicationsVersion;
    }

    /// <inheritdoc/>
    public async Task UpdateFileTransferParameters(string rootPath, string userName, string password)
    {
        // Variables such as %NAME% in the root path are expanded on this machine before the path
        // is sent to the service.
        rootPath = Environment.ExpandEnvironmentVariables(rootPath);

        var fileTransferRoot = new McFileTransferRoot
        {
            Path = rootPath,
            UserName = userName,
            Password = password
        };

        var fileTransferParameters = new McFileTransferSettings
        {
            Roots = [fileTransferRoot],
            NotificationIntervalMs = 1000
        };

        // The token must be applied before the update call, since _mcPublicService carries it on
        // its shared connection.
        await SetMcAuthentication();
        await _mcPublicService!.UpdateFileTransferParameters(fileTransferParameters);
    }

    private async Task<DsClientCertificateDetailsData> CreateDsClientCertificateData(int keySize)
    {
        // The same RSA object provides the CSR's public key and later the private key bytes that
        // are stored, so it must stay alive until the export below.
        using var rsa = RSA.Create(keySize);
        var certificateRequest = new CertificateRequest(
            s_certificateSubject,
            rsa,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);
        // Both extensions are marked critical, restricting the key to signing and key encipherment
        // and the certificate to the client authentication purpose.
        certificateRequest.CertificateExtensions.Add(
            new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        certificateRequest.CertificateExtensions.Add(
            new X509EnhancedKeyUsageExtension(
                new OidCollection {
                    new Oid(s_tlsClientCertificateOid)
                },
                true));

        // The CSR is sent as base64 of its DER bytes, and the signed result comes back as PEM.
        var certificateSignRequest = new CertificateSignRequest
        {
            CertType = CertificateType.McClient,
            CertData = Convert.ToBase64String(certificateRequest.CreateSigningRequest())
        };
        var certificateSignResponse = await _mcPublicService!.SignCertificate(certificateSignRequest);
        var certificate = X509Certificate2.CreateFromPem(certificateSignResponse.CertData);

        // The signed certificate is reduced to its DER form, which is both the stored payload and
        // the source of the reloaded instance below, so the thumbprint and expiry recorded match
        // what DecryptClientCertificate later rebuilds.
        var data = certificate.Export(X509ContentType.Cert);
        // PKCS#1 private key bytes; DecryptClientCertificate imports them with
        // ImportRSAPrivateKey, so the two formats must stay in step.
        var privateKey = rsa.ExportRSAPrivateKey();
        try
        {
            certificate = new X509Certificate2(data);
            using var signedRsa = RSA.Create();
            signedRsa.ImportRSAPrivateKey(privateKey, out _);
            // Pairing the re-imported key with the signed certificate is a consistency check:
            // CopyWithPrivateKey throws if the key does not match the certificate's public key.
            // The combined result is discarded at once.
            using var combinedCertificate = CreateCertificateWithPrivateKey(certificate, signedRsa, true);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException($"Got inconsistent signed certificate: failed to create certificate with private key: exception: {e.Message}");
        }

        // Both blobs are encrypted, then hex encoded; Expires is stored in UTC because
        // DecryptClientCertificate compares it against NotAfter converted the same way.
        return new DsClientCertificateDetailsData
        {
            Thumbprint = certificate.Thumbprint,
            CertData = Convert.ToHexString(_encryptionKey.Encrypt(data)),
            KeyData = Convert.ToHexString(_encryptionKey.Encrypt(privateKey)),
            Updated = DateTime.UtcNow,
            Expires = certificate.NotAfter.ToUniversalTime()
        };
    }

    private async Task<DsClientCertificateDetailsData> GetServerClientCertificateData(int keySize = s_normalKeySize)
    {
        McConnectionsData? mcConnectionsData;
        try
        {
            // The null-conditional means a missing provider gives null here and ends in
            // MobiControlConnectionError rather than a NullReferenceException.
            mcConnectionsData = _mcConnectionsDataProvider?.GetByIsDefault(true)
                .FirstOrDefault();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get MobiControl connection data");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.MobiControlConnectionError);
        }

        if (mcConnectionsData is null)
        {
            _logger.LogError("Failed to get MobiControl connection data");
            throw new DsClientCertificateException(
                DsClientCertificateException.DsClientCertificateError.MobiControlConnectionError);
        }

        var version = new Version(mcConnectionsData.McVersion);
        // The same minimum as CheckMobiControlVersion, but here a lower version always throws
        // LowMobiControlVersion.
        if (version < s_firstSupportedDsCommunicationsVersion)
        {
            _logger.LogError("Low MobiControl version");
            throw new DsClientCertificateException(
                DsClientCertificateException.DsClientCertificateError.LowMobiControlVersion);
        }

        await SetMcAuthentication(mcConnectionsData);

        try
        {
            // Signing, PEM parsing and the key consistency check all collapse into
            // CommunicationsError, with the detail only in the log.
            return await CreateDsClientCertificateData(keySize);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to fetch DS client certificate from MobiControl");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.CommunicationsError);
        }
    }

    private X509Certificate2 DecryptClientCertificate(DsClientCertificateDetailsData certificateData)
    {
        byte[] encryptedCertificate;
        byte[] encryptedPrivateKey;
        try
        {
            // Each field is decoded from hex and then decrypted, reversing
            // CreateDsClientCertificateData; a bad hex string or a failed decryption both become
            // InvalidCertificateDataInDb.
            encryptedCertificate = _encryptionKey.Decrypt(Convert.FromHexString(certificateData.CertData));
            encryptedPrivateKey = _encryptionKey.Decrypt(Convert.FromHexString(certificateData.KeyData));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "DS certificate data is invalid (conversion or decryption failed)");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.InvalidCertificateDataInDb);
        }

        try
        {
            using var certificate = new X509Certificate2(encryptedCertificate);
            using var rsa = RSA.Create();
            rsa.ImportRSAPrivateKey(encryptedPrivateKey, out _);
            // The thumbprint is compared ignoring case, and expiry must equal the stored Expires
            // exactly. This ties the decrypted bytes to the record's own metadata.
            if (!(string.Equals(certificate.Thumbprint, certificateData.Thumbprint, StringComparison.InvariantCultureIgnoreCase) &&
                certificate.NotAfter.ToUniversalTime() == certificateData.Expires))
            {
                // This exception is caught by the handler below and rethrown with the same error
                // code, so callers see one error type for every validation failure.
                throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.InvalidCertificateDataInDb);
            }

            using var certificateWithPrivateKey = certificate.CopyWithPrivateKey(rsa);
            // The copy is rebuilt through PKCS#12 so the returned certificate owns its key and
            // outlives the local rsa and certificate disposed on return.
            return CreateX509Certificate2(certificateWithPrivateKey);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "DS certificate data is invalid");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.InvalidCertificateDataInDb, e.Message);
        }
    }

    private static X509Certificate2 CreateCertificateWithPrivateKey(X509Certificate2 certificate, RSA certificateRsa, bool disposeRsa)
    {
        // A certificate that already has a key is returned as is, and certificateRsa is ignored.
        if (certificate.HasPrivateKey)
        {
            return certificate;
        }

        var withPrivateKey = certificate.CopyWithPrivateKey(certificateRsa);
        // When disposeRsa is set, the copy is rebuilt as a standalone PKCS#12-loaded certificate
        // and the intermediate copy is disposed. Otherwise the caller receives the copy tied to
        // its RSA object.
        if (disposeRsa)
        {
            var result = CreateX509Certificate2(withPrivateKey);
            withPrivateKey.Dispose();
            return result;
        }

        return withPrivateKey;
    }

    private static X509Certificate2 CreateX509Certificate2(X509Certificate2 certificateWithPrivateKey)
    {
        // The result is loaded into the machine key set and marked exportable, with no PKCS#12
        // password on either the export or the import side.
        const X509KeyStorageFlags storageFlags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable;
        string? certPassword = null;
        return new X509Certificate2(certificateWithPrivateKey.Export(X509ContentType.Pkcs12, certPassword), certPassword, storageFlags);
    }

    private async Task SetMcAuthentication()
    {
        // Repeats the default-connection lookup of GetServerClientCertificateData for callers that
        // have no connection data yet, with the same error mapping.
        McConnectionsData? mcConnectionsData;
        try
        {
            mcConnectionsData = _mcConnectionsDataProvider?.GetByIsDefault(true)
                .FirstOrDefault();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get MobiControl connection data");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.MobiControlConnectionError);
        }

        if (mcConnectionsData is null)
        {
            _logger.LogError("Failed to get MobiControl connection data");
            throw new DsClientCertificateException(
                DsClientCertificateException.DsClientCertificateError.MobiControlConnectionError);
        }

        await SetMcAuthentication(mcConnectionsData);
    }

    private async Task SetMcAuthentication(McConnectionsData mcConnectionsData)
    {
        // The service account name and the encrypted password come from settings; both Get results
        // are assumed non-null.
        var accountCredential = new AccountCredentialModel
        {
            UserName = _settingsDataProvider!.Get("MCServiceUserName").Data!,
            Password = _encryptionKey.Decrypt(_settingsDataProvider.Get("MCServiceUserPassword").Data!)
        };
        var mcConnection = mcConnectionsData.ToModel(_encryptionKey);
        // A password-grant token request that combines the connection's client id and secret with
        // the account credentials.
        var tokenRequest = new MobiControlPasswordTokenRequest(mcConnection.ClientId, mcConnection.StoreClientSecret, accountCredential.UserName, accountCredential.Password);
        var response = await _mcPublicService!.RequestToken(tokenRequest);
        // An empty token fails with InvalidOperationException, which public callers do not wrap,
        // unlike the DsClientCertificateException used elsewhere.
        if (string.IsNullOrEmpty(response.Token))
        {
            throw new InvalidOperationException("Failed to get MC client token");
        }

        // Applying the token mutates the shared service connection, so later calls on
        // _mcPublicService run with this account's authorization.
        _mcPublicService.Connection.ApplyToken(response.Token);
    }

    private async Task<IEnumerable<string>> TestCertificate(X509Certificate2 certificate, int commConnectionTimeout)
    {
        await SetMcAuthentication();

        McServersModel? deploymentServers;
        try
        {
            deploymentServers = await _mcPublicService!.GetServers();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to get MobiControl deployment servers");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.DeploymentServersError);
        }

        // A null model or a null server list is an error, while an empty list leads to no tests
        // and an empty result.
        if (deploymentServers is null || deploymentServers.DeploymentServers is null)
        {
            _logger.LogError("Failed to get MobiControl deployment servers");
            throw new DsClientCertificateException(DsClientCertificateException.DsClientCertificateError.DeploymentServersError);
        }

        var commEnvironment = CreateDefaultCommEnvironment();
        // Keyed by address, so two servers reporting the same PrimaryManagementAddress make Add
        // throw; the finally still stops the environment.
        var testTasks = new Dictionary<string, Task<bool>>();
        try
        {
            foreach (var dsServer in deploymentServers.DeploymentServers)
            {
                var dsAddress = dsServer.PrimaryManagementAddress;
                testTasks.Add(dsAddress, TestCertificate(commEnvironment, dsAddress, certificate, commConnectionTimeout));
            }

            // The per-server tasks catch everything and return false, so WhenAll finishes without
            // faulting and every Result below is already available.
            await Task.WhenAll(testTasks.Values);
        }
        finally
        {
            // Stopped and disposed even when listing or connecting throws, because all connections
            // share this environment.
            commEnvironment.Stop();
            commEnvironment.Dispose();
        }
        // The sequence is lazy but reads only completed tasks. For example, with servers A and B
        // where only B fails, it yields just B's address, and an all-success run yields nothing.
        return testTasks.Where(t => !t.Value.Result)
                        .Select(t => t.Key);
    }

    private async Task<bool> TestCertificate(CommEnvironment commEnvironment, string dsAddress, X509Certificate2 certificate, int timeoutMs)
    {
        try
        {
            var (dsHost, dsPort) = GetDsHostPort(dsAddress);
            // A port of 0 can only come from an explicit ":0" in the address, since unparsable
            // ports fall back to the default.
            if (string.IsNullOrEmpty(dsHost) || dsPort == 0)
            {
                _logger.LogError("Failed to get DS host and/or port: {DsAddress}", dsAddress);
                return false;
            }

            // The test certificate is presented as this side's client certificate for the TLS
            // connection.
            var connection = await commEnvironment.ConnectAsync(dsHost, dsPort, certificate, true, timeoutMs);
            if (connection is null)
            {
                _logger.LogError("Connection to DS at {DsAddress} failed: returned null", dsAddress);
                return false;
            }

            var service = ServiceChannelFactory.CreateChannel<IMobiControlCommands>(connection, false);
            var registerRequest = new RegisterRequest()
            {
                ServerId = "ServerId", ServerVersion = "1.2.3.4"
            };
            // Registering proves the DS accepted the connection; any non-null response counts as
            // success.
            var response = service.Register(registerRequest);
            if (response is null)
            {
                _logger.LogError("Connection to DS at {DsAddress} failed: invalid response from server", dsAddress);
                return false;
            }

            _logger.LogDebug("Successfully connected and registered at DS {DsAddress}", dsAddress);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to check connection to DS at {DsAddress}: got exception", dsAddress);
            return false;
        }
    }

    /// <summary>
    /// Builds the comm environment the test connections run through, with SSL on and client
    /// certificates not required of peers, since this side only opens outgoing connections.
    /// </summary>
    private static Dratavo.MobiControl.DeploymentServer.Server CreateDefaultCommEnvironment()
    {
        var result = new Dratavo.MobiControl.DeploymentServer.Server(false)
        {
            Protocol =
            {
                DebugLevel = 2,
                PulseInterval = 240
            }
        };
        result.Protocol.Queue.Metrics.Enabled = false;
        // The queue may scale from zero up to 100 threads with no burst threads beyond that.
        result.Protocol.Queue.MinThreads = 0;
        result.Protocol.Queue.MaxThreads = 100;
        result.Protocol.Queue.MaxBurstThreads = 0;
        result.Configuration.Ssl = true;
        result.Configuration.RequireClientCertificate = false;
        return result;
    }

    private static (string, int) GetDsHostPort(string dsAddress)
    {
        // For example "srv:1234" gives ("srv", 1234), while "srv" or "srv:abc" gives ("srv",
        // 5494); an empty address gives an empty host, which the caller rejects.
        var hostPort = dsAddress.Split(':');
        var dsHost = hostPort[0];
        if (!(hostPort.Length > 1 && int.TryParse(hostPort[1], out var dsPort)))
        {
            dsPort = s_defaultDsPort;
        }

        return (dsHost, dsPort);
    }
}
