using System;
using System.Collections.Generic;
using System.Text.Json;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages.Builder;

/// <summary>
/// A builder class for constructing UnifiedMessage instances.
/// </summary>
public class UnifiedMessageBuilder
{
    /// <summary>
    /// Every access creates a new builder, so state is never shared between messages.
    /// </summary>
    public static UnifiedMessageBuilder Instance => new ();
        
    private readonly List<string> _bodySentinels = new ()
    {
        "MELLEREX_ROOM_USERS",
        
    };
    
    /// <summary>
    /// Gets or sets the transaction ID for the UnifiedMessage.
    /// </summary>
    private int? TransactionId
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the message name for the UnifiedMessage.
    /// </summary>
    private string MessageName
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the message type for the UnifiedMessage.
    /// </summary>
    private MessageType MessageType
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the sender endpoint for the UnifiedMessage.
    /// </summary>
    private MessageEndPoint Src
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the receiver endpoint for the UnifiedMessage.
    /// </summary>
    private MessageEndPoint Dst
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the message Priority for the UnifiedMessage.
    /// </summary>
    private MessagePriority Priority
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the message status for the UnifiedMessage.
    /// </summary>
    private int? Status
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the message body for the UnifiedMessage.
    /// </summary>
    private RequestBody Body
    {
        get;
        set;
    }
    
    private JsonElement? BodyElement
    {
        get;
        set;
    }

    /// <summary>
    /// Builds the UnifiedMessage instance.
    /// </summary>
    /// <typeparam name="T">The type of the message body.</typeparam>
    /// <returns>The built UnifiedMessage instance.</returns>
    public UnifiedMessage<T> Build<T>() where T : RequestBody
    {
        return BuildInstance<T>();
    }
        
    /// <summary>
    /// Builds the UnifiedMessage instance.
    /// </summary>
    /// <returns>The built UnifiedMessage instance.</returns>
    public UnifiedMessageHeader Build()
    {
        return BuildInstance();
    }

    /// <summary>
    /// Setup the header for the UnifiedMessage.
    /// </summary>
    /// <param name="transactionId">The transaction ID.</param>
    /// <returns>The builder instance.</returns>
    public UnifiedMessageBuilder SetupHeader(int? transactionId = null)
    {
        TransactionId = transactionId;
        return this;
    }

    /// <summary>
    /// Setup the payload for the UnifiedMessage.
    /// </summary>
    /// <param name="messageName">The message name.</param>
    /// <param name="src">Source of the message.</param>
    /// <param name="dst">Destination fo the message</param>
    /// <returns>The builder instance.</returns>
    public UnifiedMessageBuilder SetupRequestPayload(string messageName, MessageEndPoint src,
        MessageEndPoint dst = null)
    {
        return SetupPayload(messageName, MessageType.Request, src, dst);
    }
    
    public UnifiedMessageBuilder SetupResponsePayload(string type, MessageEndPoint src, MessageEndPoint dst,
        int status)
    {
        return SetupPayload(type, MessageType.Response, src, dst, status);
    }
    
    public UnifiedMessageBuilder SetupEventPayload(string type, MessageEndPoint src, MessageEndPoint dst = null)
    {
        return SetupPayload(type, MessageType.Event, src, dst);
    }

    public UnifiedMessageBuilder SetupContent<T>(T body) where T: RequestBody
    {
        Body = body;
        // The JSON form is captured now; changes made to the body after this call do not reach
        // Build().
        BodyElement = body.ToJson();
        return this;
    }

    public UnifiedMessageBuilder SetupEmptyContent()
    {
        Body = null;
        BodyElement = null;
        return this;
    }

    private UnifiedMessageBuilder SetupPayload(string messageName,MessageType messageType , MessageEndPoint src, MessageEndPoint dst, int? status = null)
    {
        MessageName = messageName;
        Src = src;
        Dst = dst;
        Status = status;
        MessageType = messageType;
        return this;
    }

    private UnifiedMessage<T> BuildInstance<T>() where T : RequestBody
    {
        return new UnifiedMessage<T>
        {
            Id = TransactionId is null or -1 ? new Random().Next() : TransactionId.Value,
            MessageName = MessageName,
            MessageType = MessageType,
            Src = Src,
            Dst = Dst,
            Body = Body as T,
            Status = MessageType == MessageType.Response? Status:null,
        };
    }
    

    /// <summary>
    /// Untyped variant: the body goes out as the JSON element captured by SetupContent, or null
    /// after SetupEmptyContent.
    /// </summary>
    private UnifiedMessageHeader BuildInstance()
    {
        return new UnifiedMessageHeader
        {
            Id = TransactionId is null or -1 ? new Random().Next() : TransactionId.Value,
            MessageName = MessageName,
            MessageType = MessageType,
            Src = Src,
            Dst = Dst,
            Body = BodyElement,
            Status = MessageType == MessageType.Response? Status:null
        };
    }
}
