using Backend.Tests.Rooms;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.DataAccess;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Implementation;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers;
using Dratavo.DorriRo.Framework.Session.Implementation.Services;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.TorreRel;
using Unity;
using Xunit;

namespace Backend.Tests.Session;

public class SessionServiceTests
{
    private const int HostId = 7;

    [Fact]
    public async Task ExpiredSessionIsPurgedFromCacheAndStorage()
    {
        var db = new FakeSessionDatabase { NextExpiry = DateTime.UtcNow };
        var service = CreateService(db, Fake<IMcPublicService>.Create());

        // Created a lifetime ago, so it expires now.
        var session = await service.CreateSession(Guid.NewGuid(), 0, "mc", [Tuple.Create(0, "mc", new JsonWebTokenResponse { Token = "a", RefreshToken = "r", ExpiresInSeconds = 3600 })],
            "password", "user", "domain", "host", DateTime.UtcNow.AddSeconds(-3600));
        Assert.True(service.IsSetupPermissionRequired(session.Id));

        await WaitFor(() => db.PurgeCalls.Count >= 2);
        Assert.False(service.IsSetupPermissionRequired(session.Id));
        Assert.All(db.PurgeCalls, hostId => Assert.Equal(HostId, hostId));
    }

    [Fact]
    public async Task TokenIsRenewedBeforeItExpires()
    {
        var sessionId = Guid.NewGuid();
        var now = DateTime.UtcNow;
        var token = new McTokenData { SessionId = sessionId, McConnectionId = 0, AccessToken = "old", RefreshToken = "refresh", GrantType = "password", CreationTime = now.AddMinutes(-59), ExpirationTime = now.AddMinutes(1) };
        var db = new FakeSessionDatabase();
        db.Sessions[sessionId] = new SessionData { Id = sessionId, HostId = HostId, CreationTime = now, ExpirationTime = now.AddHours(1), McTokens = [token] };
        db.Tokens.Add(token);

        var client = Fake<IMcPublicService>.Create();
        client.On["RequestToken"] = _ => Task.FromResult(new JsonWebTokenResponse { Token = "new", RefreshToken = "refresh2", ExpiresInSeconds = 3600 });
        CreateService(db, client);

        await WaitFor(() => db.Saved.Any());
        var saved = db.Saved.Last().McTokens.Single();
        Assert.Equal("new", saved.AccessToken);
        Assert.Equal("refresh2", saved.RefreshToken);
        Assert.Empty(db.DeletedTokens);
    }

    [Fact]
    public async Task TokenWhoseRenewalGetsNoAnswerIsDropped()
    {
        var sessionId = Guid.NewGuid();
        var now = DateTime.UtcNow;
        var token = new McTokenData { SessionId = sessionId, McConnectionId = 0, AccessToken = "old", RefreshToken = "refresh", GrantType = "password", CreationTime = now.AddMinutes(-59), ExpirationTime = now.AddMinutes(1) };
        var db = new FakeSessionDatabase();
        db.Sessions[sessionId] = new SessionData { Id = sessionId, HostId = HostId, CreationTime = now, ExpirationTime = now.AddHours(1), McTokens = [token] };
        db.Tokens.Add(token);

        var client = Fake<IMcPublicService>.Create();
        client.On["RequestToken"] = _ => Task.FromResult<JsonWebTokenResponse>(null);
        CreateService(db, client);

        await WaitFor(() => db.DeletedTokens.Any());
        Assert.Equal(Tuple.Create(sessionId, 0), Assert.Single(db.DeletedTokens));
    }

    [Fact]
    public async Task CodeGrantProviderKeepsTheDefaultConnectionsToken()
    {
        var mobiControl = Fake<IMobiControlClientProvider>.Create();
        mobiControl.On["GetDefaultConnectionId"] = _ => 1;
        var torreRel = Fake<ITorreRelConfigurationHandler>.Create();
        torreRel.On["IsIntegrationEnabled"] = _ => Task.FromResult(true);
        var factory = new MobiControlTokenProviderFactory(torreRel.Object, mobiControl.Object, Fake<IClientsDataProvider>.Create().Object, Fake<IEncryptionKey>.Create().Object);

        var provider = await factory.CreateProvider([
            new McToken(2, null, "second", "r2", DateTime.UtcNow, TimeSpan.FromHours(1), "code"),
            new McToken(1, null, "first", "r1", DateTime.UtcNow, TimeSpan.FromHours(1), "code")]);

        Assert.Equal("first", provider.PrimaryToken.AccessToken);
    }

    [Fact]
    public async Task RoleTokenIsAddedToASessionLoadedWithoutOne()
    {
        var sessionId = Guid.NewGuid();
        var db = new FakeSessionDatabase();
        db.Sessions[sessionId] = new SessionData { Id = sessionId, HostId = HostId, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1), McTokens = [] };
        var session = await CreateService(db, Fake<IMcPublicService>.Create()).GetSessionById(sessionId);

        await session.AddRoleBasedToken("device", new McToken(0, "device", "role", null, DateTime.UtcNow, TimeSpan.FromHours(1), "urn:dratavo:params:oauth:grant-type:signed-uri-exchange"));

        Assert.True(session.IsValid("device"));
    }

    private static ISessionService CreateService(FakeSessionDatabase db, Fake<IMcPublicService> client)
    {
        var key = Fake<IEncryptionKey>.Create();
        key.On["Encrypt"] = args => args[0];
        key.On["Decrypt"] = args => args[0];
        var encryption = Fake<IEncryptionManager>.Create();
        encryption.On["GetEncryptionKey"] = _ => key.Object;

        var mobiControl = Fake<IMobiControlClientProvider>.Create();
        mobiControl.On["GetMConnection"] = _ => Task.FromResult(new McConnectionModel { ClientId = "c", StoreClientSecret = "s" });
        mobiControl.On["GetMcPublicServiceClient"] = _ => Task.FromResult(client.Object);
        var hosts = Fake<IReadOnlyHostProvider>.Create();
        hosts.On["get_CurrentHost"] = _ => new HostModel { HostId = HostId };

        var container = new UnityContainer();
        container.RegisterInstance(encryption.Object);
        container.RegisterInstance("SystemDatabaseConnection", "Server=127.0.0.1");
        container.RegisterInstance(mobiControl.Object);
        container.RegisterInstance(hosts.Object);
        container.RegisterInstance(Fake<ITorreRelConfigurationHandler>.Create().Object);
        container.RegisterInstance(new OAuthConfigSection
        {
            ValraNixProvider = new OAuthProviderConfigElement { RefreshTokenExpireTimeInSeconds = 3600, McTokenGraceIntervalInSeconds = 300 }
        });
        container.AddSessionService();
        container.RegisterInstance<ISessionDataProvider>(db);
        return container.Resolve<ISessionService>();
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }
}

/// <summary>The session and token tables in memory, in place of the im_*Session / im_*McToken procedures.</summary>
internal class FakeSessionDatabase : ISessionDataProvider
{
    public Dictionary<Guid, SessionData> Sessions { get; } = new();
    public List<McTokenData> Tokens { get; } = new();
    public List<SessionData> Saved { get; } = new();
    public List<int> PurgeCalls { get; } = new();
    public List<Tuple<Guid, int>> DeletedTokens { get; } = new();
    public DateTime? NextExpiry { get; set; }

    public Task<IEnumerable<SessionData>> GetAsync(int? hostId, IEnumerable<Guid> sessionIds, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<SessionData>>(sessionIds.Where(Sessions.ContainsKey).Select(id => Sessions[id]).ToList());

    public Task<int> SetAsync(SessionData value, CancellationToken cancellationToken)
    {
        value.McTokens = value.McTokens.ToList();
        lock (Saved)
        {
            Saved.Add(value);
        }

        return Task.FromResult(1);
    }

    public Task<int> DeleteAsync(IEnumerable<Guid> sessionIds, CancellationToken cancellationToken) => Task.FromResult(0);

    public Task<DateTime?> RemoveExpiredGetEarliestTimestamp(int hostId, CancellationToken cancellationToken = default)
    {
        lock (PurgeCalls)
        {
            PurgeCalls.Add(hostId);
        }

        return Task.FromResult(PurgeCalls.Count == 1 ? NextExpiry : null);
    }

    public Task<IEnumerable<McTokenData>> GetMcTokensToRenew(DateTime expireBeforeOrAt, int hostId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<McTokenData>>(Saved.Count > 0 ? [] : Tokens.Where(t => t.ExpirationTime <= expireBeforeOrAt).ToList());

    public Task<IEnumerable<McTokenData>> GetEarliestToExpireMcTokens(int hostId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<McTokenData>>([]);

    public Task<int> DeleteMcTokensAsync(IEnumerable<Tuple<Guid, int>> mcTokenKeys, CancellationToken cancellationToken = default)
    {
        DeletedTokens.AddRange(mcTokenKeys);
        return Task.FromResult(0);
    }

    public Task DeleteSessionsByUserIdAsync(Guid userId, CancellationToken cancellationToken) => Task.CompletedTask;
}
