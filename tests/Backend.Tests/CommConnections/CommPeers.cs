using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Backend.Tests.CommConnections;

/// <summary>
/// What the comm-connection tests share: time limit, a free loopback port, a self-signed server
/// certificate, and waiting for a state.
/// </summary>
internal static class CommPeers
{
    public static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The server-to-server signing key is process-wide; the Landanix.Shared tests set this same key.
    /// </summary>
    public const string SigningKey = "0123456789abcdef0123456789abcdef";

    private static readonly Lazy<X509Certificate2> LazyCertificate = new Lazy<X509Certificate2>(() =>
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    });

    public static X509Certificate2 Certificate => LazyCertificate.Value;

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Polls until the value satisfies the condition, at most <see cref="Limit"/>.
    /// </summary>
    public static async Task<T> WaitFor<T>(Func<T> value, Func<T, bool> done)
    {
        var deadline = DateTime.UtcNow + Limit;
        T current;
        while (!done(current = value()) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(50);
        }

        return current;
    }
}

internal sealed class FakeTracerSettings : ICommTracerSettingsProvider
{
    public DorriroCommTracerSettings Current { get; set; } = new DorriroCommTracerSettings();

    public void Reload()
    {
    }
}

internal sealed class FakeMellerexHandler : IInterMellerexMessageHandler
{
    public TaskCompletionSource<string> Delivered { get; } = new TaskCompletionSource<string>();

    public Task<InterMellerexSendRes> DeliverByParticipantId(Guid pid, string message)
    {
        Delivered.TrySetResult(message);
        return Task.FromResult(new InterMellerexSendRes { StatusCode = 200 });
    }

    public Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message) => throw new NotSupportedException();

    public Task HandleServerEvent(string message) => throw new NotSupportedException();

    public Task<InterMellerexSendRes> HandleServerRequest(string message) => throw new NotSupportedException();
}

internal sealed class FakeLiveViewXds : ILiveViewXdsService
{
    public TaskCompletionSource<(string DeviceId, int Flag, int[] Sessions)> Flags { get; } = new TaskCompletionSource<(string, int, int[])>();

    public Task Process(string liveViewPayload) => throw new NotSupportedException();

    public Task Feed(int sessionId, string liveViewPayload) => throw new NotSupportedException();

    public void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds) => Flags.TrySetResult((deviceId, summaryFlag, sessionIds.ToArray()));
}

internal sealed class FakeFindDeviceXds : IFindDeviceXdsService
{
    public Task<bool> Process(string findDevicePayload, bool forceExecution = false) => throw new NotSupportedException();

    public bool Forward(string findDevicePayload, string deviceId) => throw new NotSupportedException();

    public Task<MapCredentials> GetMapCredentials() => throw new NotSupportedException();
}
