using System.Text.Json;
using AutoMapper;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Mapper.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LiveSupport;

public class WireModelTests
{
    private static readonly Guid UserId = Guid.Parse("0b7e4a52-9a7d-4a43-9d5e-1f4f3f0f6a11");
    private static readonly Guid WatchedId = Guid.Parse("5c2d1e3f-0000-4000-8000-000000000002");

    private static (IUnifiedMessageSerializer Serializer, IMapper Mapper) CreateChannelParts()
    {
        // Registered as the signalling and call services register them.
        UnifiedMessageContentRegistrar.RegisterUnifiedMessages();
        var provider = new ServiceCollection()
            .AddAutoMapper(typeof(UnifiedMessageProfile).Assembly)
            .AddSingleton<IUnifiedMessageSerializer, UnifiedMessageSerializer>()
            .BuildServiceProvider();
        return (provider.GetRequiredService<IUnifiedMessageSerializer>(), provider.GetRequiredService<IMapper>());
    }

    [Fact]
    public void ChannelTextParsesIntoTypedMessageAndTheReplyGoesOutWithNumericEnums()
    {
        var (serializer, mapper) = CreateChannelParts();
        var text = $$$"""{"id":42,"typ":"PR_SUB","knd":0,"src":{"sid":"","pid":"{{{UserId}}}"},"body":{"reset":true,"pids":["{{{WatchedId}}}"]}}""";

        var message = serializer.Deserialize(JsonHelper.Deserialize<UnifiedMessageHeader>(text), out _);

        var request = Assert.IsType<UnifiedMessage<PresenceSubscribeRequest>>(message);
        Assert.Equal((42, "PR_SUB", MessageType.Request, UserId), (request.Id, request.MessageName, request.MessageType, request.Src.UserId.Value));
        Assert.True(request.Body.Reset);
        Assert.Equal(WatchedId, Assert.Single(request.Body.Pids));
        Assert.Empty(request.Validate());

        // The reply is built as the signalling connection builds it: header copied, body replaced.
        var response = mapper.Map<UnifiedMessage<PresenceStates>>(request);
        response.MessageType = MessageType.Response;
        response.Status = 200;
        response.Body = new PresenceStates { States = [new PresenceData { UserId = WatchedId, Status = PresenceStatus.Busy }] };

        var json = JsonDocument.Parse(JsonHelper.Serialize((IUnifiedMessage)response)).RootElement;
        Assert.Equal(42, json.GetProperty("id").GetInt32());
        Assert.Equal("PR_SUB", json.GetProperty("typ").GetString());
        Assert.Equal(1, json.GetProperty("knd").GetInt32());
        Assert.Equal(200, json.GetProperty("status").GetInt32());
        Assert.Equal(2, json.GetProperty("body").GetProperty("states")[0].GetProperty("status").GetInt32());
    }

    [Fact]
    public void KindWithNoRegisteredBodyIsNotParsed()
    {
        var (serializer, _) = CreateChannelParts();
        var text = """{"id":1,"typ":"PR_SUB","knd":9,"body":{"reset":false,"pids":[]}}""";

        Assert.Null(serializer.Deserialize(JsonHelper.Deserialize<UnifiedMessageHeader>(text), out _));
    }

    [Fact]
    public void FileTransferFailureReadsBackThroughTheBaseType()
    {
        var json = JsonHelper.Serialize<ExceptionMessage>(new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed, "Room not found"));

        var message = Assert.IsType<FileTransferFailedExceptionMessage>(JsonHelper.Deserialize<ExceptionMessage>(json));
        Assert.Equal(("Room not found", ErrorCode.FileTransferFailed), (message.Details, message.ErrorCode));
    }
}
