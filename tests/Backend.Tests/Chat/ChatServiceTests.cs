using System.IO.Compression;
using Backend.Tests.LiveSupport;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Configuration;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Encryption;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using MessageAckRequest = Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts.MessageAckRequest;

namespace Backend.Tests.Chat;

public class ChatServiceTests : IDisposable
{
    private readonly FakeChatDatabase _db = new();
    private readonly Fake<IConnectionManager> _connections = Fake<IConnectionManager>.Create();
    private readonly AttachmentServiceConfig _attachments = new() { StorageFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/" };
    private readonly IServiceProvider _provider;
    private readonly Guid _alice = Guid.NewGuid(), _bob = Guid.NewGuid();
    private readonly Room _room;

    public ChatServiceTests()
    {
        _room = new Room { Id = Guid.NewGuid(), OwnerId = _alice, Participants = [new RoomParticipant { UserId = _alice }, new RoomParticipant { UserId = _bob }] };
        var rooms = Fake<IRoomServiceClient>.Create();
        rooms.On[nameof(IRoomServiceClient.GetAsync)] = args => Task.FromResult((Guid)args[0] == _room.Id ? _room : null);
        var directories = Fake<IDirectoryAccessorService>.Create();
        directories.On[nameof(IDirectoryAccessorService.GetAttachmentServiceConfig)] = _ => _attachments;

        // Registered as 061's AddChatDependency and 021's AddMellerexDependency do, with the Chat* providers faked.
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<ChatConfiguration>(c => c.MessagesBatchSize = 20);
        services.AddSingleton<ISettingsDataProvider>(new SqlSettingsDataProvider(new FakeAdoSettingsDataProvider(), NullLogger<SqlSettingsDataProvider>.Instance));
        services.AddSingleton(_connections.Object);
        services.AddSingleton(rooms.Object);
        services.AddSingleton(directories.Object);
        services.AddSingleton(Fake<IParticipantAnonymizationService>.Create().Object);
        services.AddSingleton<IChatRoomService, ChatRoomService>();
        services.AddSingleton<IMessageService, MessageService>();
        services.AddTransient<IMessageAckService, MessageAckService>();
        services.AddSingleton<IRoomManagerService, RoomManagerService>();
        services.AddTransient<IChatArchiveService, ChatArchiveService>();
        services.AddSingleton<IChatMessageDataProvider>(_db);
        services.AddSingleton<IChatAttachmentDataProvider>(_db);
        services.AddSingleton<IChatArchiveDataProvider>(_db);
        services.AddSingleton<IMessageAckBatchingExecutor>(_db);
        services.AddSingleton(Fake<IChatMessageStatusDataProvider>.Create().Object);
        services.AddSingleton<IChatServiceDataProvider, SqlChatDataProvider>();
        services.AddSingleton<IChatEncryptor, ChatEncryptor>();
        _provider = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        if (Directory.Exists(_attachments.StorageFolder)) Directory.Delete(_attachments.StorageFolder, true);
    }

    private IChatRoomService Chat => _provider.GetRequiredService<IChatRoomService>();

    private List<(IEnumerable<Guid> Users, object Body)> Sent(string messageType) =>
        _connections.CallsTo(nameof(IConnectionManager.SendEventToPeersAsyncByUserId))
            .Where(a => (string)a[0] == messageType).Select(a => ((IEnumerable<Guid>)a[1], a[2])).ToList();

    [Fact]
    public async Task MessageIsStoredEncryptedAndDeliveredToEveryParticipant()
    {
        Assert.True(await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hello" }, _alice));

        var row = Assert.Single(_db.Messages);
        Assert.NotEqual("Hello"u8.ToArray(), row.Text);
        var (users, body) = Assert.Single(Sent("CHAT_MESSAGE"));
        Assert.Equal([_alice, _bob], users);
        Assert.Equal(row.Id, ((ChatMessageEvent)body).ChatMessage.MessageId);
        var history = await Chat.GetRoomMessages(new RoomMessagesHistoryRequest { TargetId = _room.Id }, _bob);
        Assert.Equal("Hello", Assert.IsType<TextChatMessage>(Assert.Single(history)).Content);
    }

    [Fact]
    public async Task MessageFromSomeoneOutsideTheRoomIsRefused()
    {
        Assert.False(await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hi" }, Guid.NewGuid()));

        Assert.Empty(_db.Messages);
        Assert.Empty(Sent("CHAT_MESSAGE"));
    }

    [Fact]
    public async Task MessageTheStoreRefusesIsNeitherReportedSentNorDelivered()
    {
        _db.RefuseMessages = true;

        Assert.False(await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hello" }, _alice));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Chat.AddAttachment(_room.Id, _bob, "report.pdf", 3, new string('a', 64)));

        Assert.Empty(_db.Attachments);
        Assert.Empty(Sent("CHAT_MESSAGE"));
    }

    [Fact]
    public async Task HistoryKeepsTheOtherMessagesWhenOneCannotBeDecrypted()
    {
        await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hello" }, _alice);
        _db.Messages.Add(new ChatMessageData { Id = Guid.NewGuid(), RoomId = _room.Id, SenderId = _bob, PayloadType = (int)PayloadType.Text, Text = new byte[32], SendTime = 1 });

        var history = await Chat.GetRoomMessages(new RoomMessagesHistoryRequest { TargetId = _room.Id }, _bob);

        Assert.Equal("Hello", Assert.IsType<TextChatMessage>(Assert.Single(history)).Content);
    }

    [Fact]
    public async Task AcknowledgementSkipsMalformedIdsAndTellsReaderAndSender()
    {
        await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hello" }, _alice);
        var id = _db.Messages.Single().Id;

        var ack = _provider.GetRequiredService<IMessageAckService>();
        Assert.True(await ack.HandleMessageAcknowledgement(new MessageAckRequest { MessageIds = [id.ToString(), "not-an-id"], MessageAckStatus = MessageAckStatus.Read }, _bob));

        Assert.Equal([id], Assert.Single(_db.Acks).MessageIds);
        var (users, body) = Assert.Single(Sent("CHAT_MESSAGE_ACK"));
        Assert.Equal([_bob, _alice], users);
        var status = ((ChatMessageAckEvent)body).ChatMessage.MessageStatuses[_bob.ToString()];
        Assert.True(status.Received && status.Read);
    }

    [Fact]
    public async Task ClosedRoomTranscriptHoldsItsMessagesEventsAndAttachments()
    {
        var hash = new string('a', 64);
        await Chat.SendMessage(new TextChatMessage { RoomId = _room.Id, Content = "Hello" }, _alice);
        await Chat.AddAttachment(_room.Id, _bob, "report.pdf", 3, hash);
        await Chat.SendInLineSessionEvent(_room.Id, _alice, new RoomEventPayload { EventType = InLineSessionEvent.CallStarted });
        await _provider.GetRequiredService<IRoomManagerService>().HandleRoomRemoved(_room.Id, CancellationToken.None);
        Directory.CreateDirectory(_attachments.ChatStorageFolder);
        await File.WriteAllTextAsync(Path.Combine(_attachments.ChatStorageFolder, hash), "pdf");
        var roomData = new RoomArchiveDataExtended
        {
            Room = new RoomArchiveData { Id = _room.Id },
            Participants = [],
            ParticipantsAll = [new RoomParticipantArchiveData { ParticipantId = _alice, DisplayName = "Alice" }, new RoomParticipantArchiveData { ParticipantId = _bob, DisplayName = "Bob" }]
        };

        using var stream = new MemoryStream();
        await _provider.GetRequiredService<IChatArchiveService>().StreamSessionArchive(roomData, "transcript.txt", true, true, stream);

        Assert.Empty(_db.Messages);
        using var zip = new ZipArchive(new MemoryStream(stream.ToArray()));
        var transcript = await new StreamReader(zip.GetEntry("transcript.txt")!.Open()).ReadToEndAsync();
        Assert.Contains("Alice: Hello", transcript);
        Assert.Contains("report.pdf, 3 B", transcript);
        Assert.Contains("*Call started*", transcript);
        var file = Assert.Single(zip.Entries, e => e.Name.EndsWith("[Bob] report.pdf"));
        Assert.Equal("pdf", await new StreamReader(file.Open()).ReadToEndAsync());
    }
}
