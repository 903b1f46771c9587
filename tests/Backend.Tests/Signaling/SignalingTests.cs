using System.Security.Cryptography;
using System.Text.Json;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.Signaling;

public class SignalingTests
{
    /// <summary>The call service's one-liner (150 HandleIceCandidatesMessage): candidates go on to the connection named in dst.</summary>
    private static void ForwardIceCandidatesAsTheCallServiceDoes(SignalingNode node)
    {
        var connections = node.Services.GetRequiredService<IConnectionManager>();
        node.Services.GetRequiredService<IInternalMessagesService>().On<IceCandidatesMessage>()
            .Subscribe(m => _ = connections.ForwardEventToPeerAsync(m.Message));
    }

    /// <summary>The chat service's upload request (061 OnChatUploadRequest): the session answer goes back as the reply.</summary>
    private static void OpenUploadsAsTheChatServiceDoes(SignalingNode node)
    {
        var files = node.Services.GetRequiredService<IFileTransferService>();
        node.Services.GetRequiredService<IInternalMessagesService>().On<FileUploadRequest>()
            .Subscribe(m => _ = files.StartUploadSession(m.Connection, m.Message.Body, r => m.Connection.Reply(m.Message, r)));
    }

    private static async Task<JsonElement> SendCandidateAndReceive(SignalingClient from, SignalingClient to)
    {
        var body = new { callId = Guid.NewGuid(), iceCandidates = new[] { new { candidate = "candidate:1 1 udp 1 127.0.0.1 5000 typ host", sdpMid = "0" } } };
        await from.SendAsync("CALL_MEDIA_ICE_CANDIDATES", 2, body, new { pid = to.UserId, cid = to.ConnectionId });
        return await to.ReceiveAsync("CALL_MEDIA_ICE_CANDIDATES");
    }

    [Fact]
    public async Task ClientsConnectAndAMessageIsRoutedToTheOtherParticipantsConnection()
    {
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider());
        ForwardIceCandidatesAsTheCallServiceDoes(node);
        using var a = await SignalingClient.ConnectAsync(node);
        using var b = await SignalingClient.ConnectAsync(node);

        var received = await SendCandidateAndReceive(a, b);

        Assert.Equal(a.UserId, received.GetProperty("src").GetProperty("pid").GetGuid());
        Assert.Equal(a.ConnectionId, received.GetProperty("src").GetProperty("cid").GetGuid());
        Assert.StartsWith("candidate:1", received.GetProperty("body").GetProperty("iceCandidates")[0].GetProperty("candidate").GetString());
    }

    [Fact]
    public async Task MessageForAParticipantOnAnotherServerGoesThroughTheInterServerClient()
    {
        var routes = new FakeRouteDataProvider();
        await using var one = await SignalingNode.StartAsync("sig-1", routes);
        await using var two = await SignalingNode.StartAsync("sig-2", routes);
        one.AddPeer(two);
        two.AddPeer(one);
        ForwardIceCandidatesAsTheCallServiceDoes(one);
        using var a = await SignalingClient.ConnectAsync(one);
        using var c = await SignalingClient.ConnectAsync(two);

        var received = await SendCandidateAndReceive(a, c);

        Assert.Equal(a.ConnectionId, received.GetProperty("src").GetProperty("cid").GetGuid());
        Assert.Equal("sig-1", received.GetProperty("src").GetProperty("sid").GetString());
    }

    [Fact]
    public async Task ARequestThatTimesOutIsNoLongerPendingOnItsSourceConnection()
    {
        var requests = new TaskCompletionRepository(Options.Create(new RequestTimeoutConfiguration { DefaultRequestTimeoutInSec = 1 }));
        var (source, target) = (Guid.NewGuid(), Guid.NewGuid());
        var request = new UnifiedMessage<IceCandidatesMessage> { Id = 1, MessageName = "CALL_MEDIA_ICE_CANDIDATES", MessageType = MessageType.Request, Src = new MessageEndPoint("sig-1", Guid.NewGuid(), source) };

        var reply = await requests.AddToRequestList(request, target).Task;

        Assert.Equal(ConnectionMessageErrorCodeEnum.Timeout, Assert.IsType<ConnectionMessageError>(reply).ErrorCode);
        for (var i = 0; i < 100 && requests.GetPendingRequests(target).Count > 0; i++) await Task.Delay(20);
        Assert.Empty(requests.GetPendingRequests(target));
        Assert.Empty(requests.GetPendingRequests(source));
    }

    [Fact]
    public async Task ACancelCompletesTheRequestItNames()
    {
        var requests = new TaskCompletionRepository(Options.Create(new RequestTimeoutConfiguration { DefaultRequestTimeoutInSec = 30 }));
        var (source, target) = (Guid.NewGuid(), Guid.NewGuid());
        var request = new UnifiedMessage<IceCandidatesMessage> { Id = 1, MessageName = "CALL_INVITE", MessageType = MessageType.Request, Src = new MessageEndPoint("sig-1", Guid.NewGuid(), source) };
        var pending = requests.AddToRequestList(request, target).Task;
        var cancel = new UnifiedMessage<CallCancelMessage>
        {
            Id = 2, MessageName = "CALL_CANCEL", MessageType = MessageType.CancelRequest, Src = request.Src,
            Dst = new MessageEndPoint("sig-1", Guid.NewGuid(), target), Body = new CallCancelMessage { TransactionId = 1 }
        };

        requests.CancelRequest(cancel);

        Assert.Same(cancel, (await pending.WaitAsync(TimeSpan.FromSeconds(10))).Message);
        Assert.Empty(requests.GetPendingRequests(target));
    }

    [Fact]
    public async Task ConnectionCheckerWaitsAPeriodAfterAFailedPass()
    {
        var reads = 0;
        var repository = Stub.Of<IConnectionRepository>((m, _) =>
        {
            if (m == nameof(IConnectionRepository.GetInactiveConnections))
            {
                Interlocked.Increment(ref reads);
                throw new InvalidOperationException("store unreachable");
            }
            return null;
        });
        var checker = new ConnectionChecker(NullLogger<ConnectionChecker>.Instance, Stub.Of<IConnectionManager>(),
            Options.Create(new ConnectionConfiguration { KeepAliveIntervalInSec = 1, ConnectionCheckerType = ConnectionCheckerType.SimpleSelect }), repository);

        await checker.StartAsync(CancellationToken.None);
        await Task.Delay(2500);
        await checker.StopAsync(CancellationToken.None);

        Assert.InRange(reads, 1, 3);
    }

    [Fact]
    public void AUserEntryRefilledWhileItsLastConnectionIsRemovedKeepsTheNewConnection()
    {
        var repository = new ConnectionRepository(Options.Create(new ConnectionConfiguration()), NullLogger<ConnectionRepository>.Instance);
        ISignalingConnection Connection(Guid id) => Stub.Of<ISignalingConnection>((m, _) => m == "get_ConnectionId" ? id : null);
        var (user, old, fresh) = (Guid.NewGuid(), Connection(Guid.NewGuid()), Connection(Guid.NewGuid()));
        repository.AddOrUpdateConnectionByParticipantId(user, new() { [old.ConnectionId] = old }, old);
        repository.GetConnectionByParticipantId(user, out var userConnections);

        // As RemoveConnection takes out the last connection, MapToUser adds the user's new one before the emptied entry is dropped.
        userConnections.TryRemove(old.ConnectionId, out _);
        repository.AddOrUpdateConnectionByParticipantId(user, new() { [fresh.ConnectionId] = fresh }, fresh);
        repository.RemoveConnectionByParticipantId(user);

        Assert.True(repository.GetConnectionByParticipantId(user, out var kept));
        Assert.Same(fresh, Assert.Single(kept.Values));
    }

    private static async Task<Guid> OfferAsync(SignalingClient client, int size, string hash)
    {
        await client.SendAsync("FILE_UPLOAD", 0, new { name = "report.txt", size, hash, roomId = Guid.NewGuid(), chunkMax = 100 });
        var answer = (await client.ReceiveAsync("FILE_UPLOAD")).GetProperty("body");
        Assert.Equal(100, answer.GetProperty("chunk").GetInt64());
        return answer.GetProperty("id").GetGuid();
    }

    /// <summary>
    /// Binary data frame: type 0, the session id big-endian, the chunk index little-endian, the bytes.
    /// As a sender does, the chunks that a non-acknowledgement (type 2) lists are sent again.
    /// </summary>
    private static async Task SendChunksAsync(SignalingClient client, Guid session, byte[] data)
    {
        Task SendChunk(long i) =>
            client.SendAsync([0, .. session.ToByteArray(bigEndian: true), .. BitConverter.GetBytes(i), .. data.Skip((int)i * 100).Take(100)]);
        client.OnBinary = async frame =>
        {
            for (var at = 17; frame[0] == 2 && at + 8 <= frame.Length; at += 8) await SendChunk(BitConverter.ToInt64(frame, at));
        };
        for (var i = 0; i * 100 < data.Length; i++) await SendChunk(i);
    }

    [Fact]
    public async Task OfferedFileIsTakenInChunksAndStoredUnderItsSha256()
    {
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider());
        OpenUploadsAsTheChatServiceDoes(node);
        using var client = await SignalingClient.ConnectAsync(node);
        var data = RandomNumberGenerator.GetBytes(250);
        var hash = Convert.ToHexString(SHA256.HashData(data));

        await SendChunksAsync(client, await OfferAsync(client, data.Length, hash), data);
        _ = client.ReceiveAsync("FILE_PROGRESS");

        var stored = Path.Combine(new AttachmentServiceConfig { StorageFolder = node.StorageFolder }.ChatStorageFolder, hash);
        for (var i = 0; i < 300 && !File.Exists(stored); i++) await Task.Delay(100);
        Assert.Equal(data, await File.ReadAllBytesAsync(stored));
    }

    [Fact]
    public async Task FileWhoseBytesDoNotMatchTheOfferedHashIsRefused()
    {
        await using var node = await SignalingNode.StartAsync("sig-1", new FakeRouteDataProvider());
        OpenUploadsAsTheChatServiceDoes(node);
        using var client = await SignalingClient.ConnectAsync(node);
        var data = RandomNumberGenerator.GetBytes(250);
        var hash = Convert.ToHexString(SHA256.HashData(data[1..]));

        await SendChunksAsync(client, await OfferAsync(client, data.Length, hash), data);

        var progress = (await client.ReceiveAsync("FILE_PROGRESS")).GetProperty("body");
        Assert.Equal((int)FileTransferStatus.Failed, progress.GetProperty("status").GetInt32());
        Assert.Equal((int)ErrorCode.FileHashIsInvalid, progress.GetProperty("errorCode").GetInt32());
        Assert.False(File.Exists(Path.Combine(new AttachmentServiceConfig { StorageFolder = node.StorageFolder }.ChatStorageFolder, hash)));
    }
}
