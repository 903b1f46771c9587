using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

/// <summary>
/// Routing address of a connection: server, user and connection id.
/// </summary>
public class MessageEndPoint
{
    /// <summary>
    /// Hostname-based dns names of the server with which client is connected. This helps in estableshing sticky route SSL enabled load balancers. Read A records in the dns.
    /// </summary>
    [JsonPropertyName("sid")]
    public string Server { get; set; }

    /// <summary>
    /// user name of the user/device logged into the client.
    /// </summary>
    [JsonPropertyName("pid")]
    public Guid? UserId { get; set; }

    /// <summary>
    /// Connection id of the client on that server.
    /// </summary>
    [JsonPropertyName("cid")]
    public Guid? ConnectionId { get; set; }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="messageEndPoint"></param>
    public MessageEndPoint(MessageEndPoint messageEndPoint) :
        this(messageEndPoint?.Server, messageEndPoint?.UserId, messageEndPoint?.ConnectionId)
    { }

    /// <summary>
    /// All three parts may be null.
    /// </summary>
    public MessageEndPoint(string server, Guid? userId, Guid? connectionId)
    {
        Server = server;
        UserId = userId;
        ConnectionId = connectionId;
    }

    /// <summary>
    /// Server defaults to an empty string, which Equals treats as matching any server.
    /// </summary>
    public MessageEndPoint(Guid? userId) : this(string.Empty, userId, default) { }

    /// <summary>
    /// Server is empty and both ids are null.
    /// </summary>
    public MessageEndPoint() : this(string.Empty, null, default) { }

    public override bool Equals(object obj)
    {
        if (obj == null || obj is not MessageEndPoint)
        {
            return false;
        }

        var other = obj as MessageEndPoint;
        // An empty server on either side matches any server, so ids alone decide.
        if ((string.IsNullOrEmpty(Server) || string.IsNullOrEmpty(other.Server) || Server == other.Server)
            && UserId == other.UserId
            && ConnectionId == other.ConnectionId)
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // A null Guid? gives an empty string, so a null id and a missing id hash the same. The
        // server is left out, as Equals lets an empty server match any server.
        return (UserId.ToString() + ConnectionId.ToString()).GetHashCode();
    }

    public override string ToString()
    {
        // Formatted as connection@user@server; null ids show as empty text.
        return ConnectionId.ToString() + "@" + UserId.ToString() + "@" + Server;
    }

    /// <summary>
    /// All members are strings or nullable values, so the copy shares no mutable state.
    /// </summary>
    public MessageEndPoint ShallowCopy()
    {
        return (MessageEndPoint)MemberwiseClone();
    }

    /// <summary>
    /// Create an independent copy. Avoids 'this might return null exception'
    /// </summary>
    /// <param name="messageEndPoint"></param>
    /// <returns></returns>
    public static MessageEndPoint CreateCopy(MessageEndPoint messageEndPoint)
    {
        // Returns null for null input, while the copy constructor would build an empty endpoint
        // instead.
        if (messageEndPoint == null)
        {
            return null;
        }

        return new MessageEndPoint(messageEndPoint);
    }
}
