using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

/// <summary>
/// Metadata information required during PubSub registration process. The server PubSub sub system will use this metadata to
/// identify the routing logic.
/// </summary>
public class ContentRegistrationMetadata
{
    /// <summary>
    /// Parameterless constructor leaves Options empty, so every flag check returns false.
    /// </summary>
    public ContentRegistrationMetadata() { }

    public ContentRegistrationMetadata(Type bodyType, MessageType validTypesFlag, MetadataOptions options)
    {
        this.BodyType = bodyType;
        this.ValidTypesFlag = validTypesFlag;
        this.Options = options;
    }

    /// <summary>
    /// The type of the message body.
    /// </summary>
    public Type BodyType { get; set; }

    /// <summary>
    /// A combination of flags that represent if the body type is valid on REQUESTs, RESPONSEs or both.
    /// </summary>
    public MessageType ValidTypesFlag;

    /// <summary>
    /// Request or Response can be simple notifications and may not carry any complex request or response content.
    /// This flags indicate if the content is contentless.
    /// </summary>
    public MetadataOptions Options;

    /// <summary>
    /// Indicate if the request content is contentless.
    /// </summary>
    /// <returns>Return True If the content is contentless. Otherwise False.</returns>
    public bool IsRequestContentLess()
    {
        // HasFlag compares bits, so any combination that includes this flag returns true.
        return Options.HasFlag(MetadataOptions.RequestContentLess);
    }

    /// <summary>
    /// Indicate if the response content is contentless.
    /// </summary>
    /// <returns>Return True If the content is contentless. Otherwise False.</returns>
    public bool IsResponseContentLess()
    {
        return Options.HasFlag(MetadataOptions.ResponseContentLess);
    }

    /// <summary>
    /// Check if the message type is contentless or not.
    /// </summary>
    /// <param name="messageType">Message Type: REQUEST or RESPONSE.</param>
    public bool IsContentLess(MessageType messageType)
    {
        // Any type other than REQUEST is treated as a response, including combined flags.
        return (messageType == MessageType.Request) ?
            IsRequestContentLess() : IsResponseContentLess();
    }

    /// <summary>
    /// True when the TargetUser option is set.
    /// </summary>
    public bool TargetUser()
    {
        return Options.HasFlag(MetadataOptions.TargetUser);
    }

    /// <summary>
    /// True when the TargetServer option is set.
    /// </summary>
    public bool TargetServer()
    {
        return Options.HasFlag(MetadataOptions.TargetServer);
    }
}
