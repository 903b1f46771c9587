using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Backend.Tests.FrameworkConfiguration;
using DeploymentServer;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.DsClient;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections2;

public class DsClientTests
{
    [Fact]
    public async Task ClientCertificateIsRenewedAndRegistersAtTheDeploymentServer()
    {
        var authority = CreateAuthority();
        int dsPort = FreePort();
        using var deploymentServer = new DeploymentServerStandIn(dsPort, authority);
        using var mc = new McRestServer(authority, $"127.0.0.1:{dsPort}");
        var encryptionManager = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
        var key = encryptionManager.GetEncryptionKey(EncryptionKeyName.AesGcm256);
        var connection = new McConnectionsData { Id = 1, IsDefault = true, ConnectionName = "mc", AccessUrl = $"http://127.0.0.1:{mc.Port}/MobiControl/", ClientId = "client", ClientSecret = key.Encrypt("secret"), McVersion = "2026.1.1" };
        var settings = new FakeSettingsDataProvider();
        settings.Add("MCServiceUserName", "service");
        settings.Add("MCServiceUserPassword", key.Encrypt("password"));
        var store = new FakeCertificateStore();
        var mcService = new McPublicServiceClient(1, new Version(2026, 1, 1), connection.ToModel(key).ToRestApiConfig(null), () => false, new MemoryCache(new MemoryCacheOptions()));
        var provider = new DsClientCertificateProvider(NullLogger<DsClientCertificateProvider>.Instance, encryptionManager, store, settings, new FakeMcConnections(connection), mcService);
        var logger = new OutcomeLogger();
        using var service = new DsClientCertificateAutoUpdateService(logger, settings, store, provider);

        await service.StartAsync(CancellationToken.None);
        string outcome = await logger.Outcome.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await service.StopAsync(CancellationToken.None);

        Assert.Contains("tested successfully", outcome);
        Assert.True(store.Saved.AutoUpdate);
    }

    private static X509Certificate2 CreateAuthority()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Test MobiControl Authority", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(400));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private sealed class FakeCertificateStore : IDsClientCertificateDataProvider
    {
        public DsClientCertificateDetailsData Saved { get; private set; }

        public Task AddOrUpdateMobiControlClientCertificate(DsClientCertificateDetailsData certificate, CancellationToken cancellationToken = default)
        {
            Saved = certificate;
            return Task.CompletedTask;
        }

        public Task UpdateMobiControlClientCertificateAutoUpdate(bool autoUpdate, CancellationToken cancellationToken = default) => throw new NotSupportedException();

        public Task<DsClientCertificateDetailsData> GetMobiControlClientCertificate(CancellationToken cancellationToken = default) => Task.FromResult(Saved);
    }

    private sealed class FakeMcConnections(McConnectionsData connection) : IMcConnectionsDataProvider
    {
        public ICollection<McConnectionsData> GetByIsDefault(bool? isDefault) => new[] { connection };

        public ICollection<McConnectionsData> GetAll() => throw new NotSupportedException();

        public Task<IEnumerable<McConnectionsData>> GetAllAsync() => throw new NotSupportedException();

        public McConnectionsData Get(int? id) => throw new NotSupportedException();

        public Task<McConnectionsData> GetAsync(int? id) => throw new NotSupportedException();

        public ICollection<McConnectionsData> GetByConnectionName(string connectionName) => throw new NotSupportedException();

        public Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName) => throw new NotSupportedException();

        public Task<IEnumerable<McConnectionsData>> GetByIsDefaultAsync(bool? isDefault) => throw new NotSupportedException();

        public void Insert(McConnectionsData value) => throw new NotSupportedException();

        public Task<int> InsertAsync(McConnectionsData value, Guid userId, string mcLicense = null) => throw new NotSupportedException();

        public void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns) => throw new NotSupportedException();

        public Task<int> UpdateAsync(McConnectionsData value, Guid userId, McConnectionsDataColumns ignoreColumns) => throw new NotSupportedException();

        public void Delete(int? id) => throw new NotSupportedException();

        public Task<int> DeleteAsync(int? id) => throw new NotSupportedException();

        public Task<LicenseDetails> GetLicenseAsync(int? connectionId = null) => throw new NotSupportedException();

        public Task UpdateLicenseAsync(int? connectionId, LicenseDetails mcLicense) => throw new NotSupportedException();

        public Task SyncMcInfo() => throw new NotSupportedException();
    }

    /// <summary>
    /// Keeps the first message that ends a check: the test outcome, or an error.
    /// </summary>
    private sealed class OutcomeLogger : ILogger<DsClientCertificateAutoUpdateService>
    {
        public TaskCompletionSource<string> Outcome { get; } = new TaskCompletionSource<string>();

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            string message = formatter(state, exception);
            if (logLevel >= LogLevel.Error || message.Contains("tested successfully"))
            {
                Outcome.TrySetResult($"{message} {exception}");
            }
        }
    }
}
