using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Threading.Channels;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using Xunit;

namespace Backend.Tests.LiveSupportAbstractions;

public class SignalingCommonTests
{
    /// <summary>A signalling connection that answers the access check and records the replies it is asked to send.</summary>
    public class FakeConnection : DispatchProxy
    {
        public bool Authenticated;
        public Func<Task<AccessControlResult>> Access;
        public List<(string Method, object[] Args)> Calls = new();

        public static FakeConnection Create(Action<FakeConnection> setup)
        {
            var connection = Create<ISignalingConnection, FakeConnection>();
            setup((FakeConnection)(object)connection);
            return (FakeConnection)(object)connection;
        }

        public ISignalingConnection AsConnection => (ISignalingConnection)(object)this;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add((method.Name, args));
            return method.Name switch
            {
                "get_IsAuthenticated" => Authenticated,
                nameof(ISignalingConnection.CheckAccess) => Access(),
                _ => Task.CompletedTask,
            };
        }
    }

    private static ConnectionMessage<ContentLessMessage> Message(FakeConnection connection) =>
        new(connection.AsConnection, new UnifiedMessage<ContentLessMessage>());

    [Fact]
    public void OnlyPermittedRequestsPassAndOthersAreAnsweredForbidden()
    {
        var allowed = FakeConnection.Create(c => c.Access = () => Task.FromResult(new AccessControlResult { HasPermission = true, IsFeatureEnabled = true }));
        var featureOff = FakeConnection.Create(c => c.Access = () => Task.FromResult(new AccessControlResult { HasPermission = true }));
        var failing = FakeConnection.Create(c => c.Access = () => throw new InvalidOperationException());
        var requests = new Subject<ConnectionMessage<ContentLessMessage>>();
        var passed = new List<ConnectionMessage<ContentLessMessage>>();
        using var subscription = requests.IsAllowed("ChatCore").Subscribe(passed.Add);

        requests.OnNext(Message(allowed));
        requests.OnNext(Message(featureOff));
        requests.OnNext(Message(failing));

        Assert.Same(allowed.AsConnection, Assert.Single(passed).Connection);
        var refusal = Assert.IsType<UnauthorizedMessage>(featureOff.Calls.Single(c => c.Method == "ReplyForbidden").Args[1]);
        Assert.Equal((true, false), (refusal.HasPermission, refusal.IsFeatureEnabled));
        Assert.Null(failing.Calls.Single(c => c.Method == "ReplyForbidden").Args[1]);
    }

    [Fact]
    public void MessagesOfUnauthenticatedConnectionsAreDroppedAndReported()
    {
        var signedIn = FakeConnection.Create(c => c.Authenticated = true);
        var anonymous = FakeConnection.Create(c => c.Authenticated = false);
        var requests = new Subject<ConnectionMessage<ContentLessMessage>>();
        var passed = new List<ConnectionMessage<ContentLessMessage>>();
        var refused = new List<ConnectionMessage<ContentLessMessage>>();
        using var subscription = requests.Authorize(m => m.Connection, m => { refused.Add(m); return Task.CompletedTask; }).Subscribe(passed.Add);

        requests.OnNext(Message(signedIn));
        requests.OnNext(Message(anonymous));

        Assert.Same(signedIn.AsConnection, Assert.Single(passed).Connection);
        Assert.Same(anonymous.AsConnection, Assert.Single(refused).Connection);
    }

    [Fact]
    public async Task SenderAndReceiverSessionsMoveAFileInAcknowledgedChunks()
    {
        var source = Path.GetTempFileName();
        var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var data = new byte[10_500];
        new Random(1).NextBytes(data);
        File.WriteAllBytes(source, data);
        var toReceiver = Channel.CreateUnbounded<byte[]>();
        var toSender = Channel.CreateUnbounded<byte[]>();
        var receiverDone = new TaskCompletionSource<FileTransferStatus>();
        var senderDone = new TaskCompletionSource<FileTransferStatus>();
        Func<byte[], int, int, Task> Over(Channel<byte[]> channel) => (buffer, offset, size) => channel.Writer.WriteAsync(buffer.AsSpan(offset, size).ToArray()).AsTask();
        try
        {
            var sessionId = Guid.NewGuid();
            using var receiver = new FileTransferSession(false, Guid.NewGuid(), sessionId, 1000, data.Length, 3, target,
                Over(toSender), status => Task.FromResult(receiverDone.TrySetResult(status)));
            using var sender = new FileTransferSession(true, Guid.NewGuid(), sessionId, 1000, data.Length, 3, source,
                Over(toReceiver), status => Task.FromResult(senderDone.TrySetResult(status)));

            // Packets arrive in order, as over the socket: type, session id, chunk index, data.
            _ = Task.Run(async () =>
            {
                await foreach (var packet in toReceiver.Reader.ReadAllAsync())
                {
                    var offset = 17;
                    FileTransferSession.ReadLongInt(packet, ref offset, packet.Length, out var chunk);
                    await receiver.ProceedData(chunk, packet, offset, packet.Length);
                }
            });
            _ = Task.Run(async () =>
            {
                await foreach (var packet in toSender.Reader.ReadAllAsync())
                {
                    var offset = 17;
                    FileTransferSession.ReadLongInt(packet, ref offset, packet.Length, out var chunk);
                    Assert.Equal((byte)BinaryMessageType.Ack, packet[0]);
                    await sender.ProceedAcknowledgement(chunk);
                }
            });

            Assert.Equal(FileTransferStatus.Success, await receiverDone.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(FileTransferStatus.Success, await senderDone.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(data, File.ReadAllBytes(target));
        }
        finally
        {
            toReceiver.Writer.TryComplete();
            toSender.Writer.TryComplete();
            File.Delete(source);
            File.Delete(target);
        }
    }

    [Fact]
    public void ReceivingIntoAFileThatExistsIsRefusedAsAnInvalidFileNotAsAFullDisk()
    {
        var target = Path.GetTempFileName();
        try
        {
            var refusal = Assert.Throws<FileTransferFailedException>(() => new FileTransferSession(false, Guid.NewGuid(), Guid.NewGuid(), 1000, 10, 3, target,
                (_, _, _) => Task.CompletedTask, _ => Task.CompletedTask));

            Assert.Equal(ErrorCode.SendFileInvalidFile, refusal.ErrorCode);
        }
        finally
        {
            File.Delete(target);
        }
    }
}
