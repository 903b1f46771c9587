/*
 * Collects message fields through chained Setup calls, then produces either a typed
 * UnifiedMessage<T> carrying the body object or a UnifiedMessageHeader carrying its JSON form.
 * SetupContent fills both body forms at once, so either Build can follow it. Fields left unset
 * keep their defaults, and each Build reads the builder's current state without resetting it.
 */
using System.Text.Json;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.Mellerex.Share.Utils.UnifiedMessages.Builder;

public class UnifiedMessageBuilder
{
    /// <summary>
    /// Returns a fresh builder on each access, so separate chains never share state.
    /// </summary>
    public static UnifiedMessageBuilder Instance => new UnifiedMessageBuilder();

    /// <summary>
    /// Each message type has it's own payload name e.g. Room join payload name is 'MELLEREX_ROOM_JOIN'
    /// so that the corresponding module who listens for the certain message type can filter the proper messages
    /// for example all messages with payload 'MELLEREX_ROOM_JOIN' goes to chat history management and other modules which handle actions related to join a room
    /// For this reason you need to set your payload name
    /// </summary>
    private readonly List<string> emittableTypes = new List<string>()
    {
        "MELLEREX_ROOM_USERS"
    };
    
     /// <summary>
     /// A value of null or -1 makes Build pick a random non-negative id instead.
     /// </summary>
     private int? TransactionId { get; set; }
     private string MessageName { get; set; }
     private MessageType MessageType { get; set; }
     private MessageEndPoint Src { get; set; }
     private MessageEndPoint Dst { get; set; }
     private MessagePriority Priority { get; set; }
     /// <summary>
     /// Kept in the built message only when MessageType is Response.
     /// </summary>
     private int? Status { get; set; }
     private RequestBody? Body { get; set; }
     private JsonElement? BodyElement { get; set; }

    public UnifiedMessage<T> Build<T>() where T : RequestBody
    {
        return BuildPayload<T>();
    }

    public UnifiedMessageHeader Build()
    {
        return BuildPayload();
    }

    public UnifiedMessageBuilder SetupHeader(int? transactionId = null)
    {
        TransactionId = transactionId;
        return this;
    }

    public UnifiedMessageBuilder SetupRequestPayload(string messageName,
        MessageEndPoint src,
        MessageEndPoint dst)
    {
        return SetupMessagePayload(messageName, MessageType.Request, src, dst);
    }

    public UnifiedMessageBuilder SetupResponsePayload(string type, MessageEndPoint src, MessageEndPoint dst,
        int status)
    {
        return SetupMessagePayload(type, MessageType.Response, src, dst, status);
    }

    public UnifiedMessageBuilder SetupEventPayload(string type, MessageEndPoint src, MessageEndPoint dst)
    {
        return SetupMessagePayload(type, MessageType.Event, src, dst);
    }

    public UnifiedMessageBuilder SetupContent<T>(T body) where T : RequestBody
    {
        Body = body;
        // Stores the JSON form beside the object so that Build() can emit it without knowing T.
        BodyElement = body.ToJson();
        return this;
    }

    public UnifiedMessageBuilder SetupEmptyContent()
    {
        // Clears both forms so that neither Build carries a body from an earlier SetupContent.
        Body = null;
        BodyElement = null;
        return this;
    }

    /// <summary>
    /// Overwrites status on every call, so request and event setups leave it null.
    /// </summary>
    private UnifiedMessageBuilder SetupMessagePayload(string? messageName,
        MessageType messageType,
        MessageEndPoint src,
        MessageEndPoint dst,
        int? status = null)
    {
        MessageName = messageName;
        Src = src;
        Dst = dst;
        Status = status;
        MessageType = messageType;
        return this;
    }

    private UnifiedMessage<T> BuildPayload<T>() where T : RequestBody
    {
        // Body as T yields null instead of throwing when the stored body is not a T. The id comes
        // from new Random().Next() when TransactionId is null or -1; SetupHeader(42) gives Id 42.
        return new UnifiedMessage<T>()
        {
            Id = TransactionId == null || TransactionId == -1 ? new Random().Next() : TransactionId.Value,
            MessageName = MessageName,
            MessageType = MessageType,
            Src = Src,
            Dst = Dst,
            Body = Body as T,
            Status = MessageType == MessageType.Response ? Status : null
        };
    }

    private UnifiedMessageHeader BuildPayload()
    {
        // Uses the same id and status rules as the typed build, but the body is the stored
        // JsonElement, which is null after SetupEmptyContent or when no content was set.
        return new UnifiedMessageHeader()
        {
            Id = TransactionId == null || TransactionId == -1 ? new Random().Next() : TransactionId.Value,
            MessageName = MessageName,
            MessageType = MessageType,
            Src = Src,
            Dst = Dst,
            Body = BodyElement,
            Status = MessageType == MessageType.Response ? Status : null
        };
    }
}
