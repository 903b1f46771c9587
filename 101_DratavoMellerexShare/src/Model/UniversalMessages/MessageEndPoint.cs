/*
 * Identifies where a message comes from or goes to by server, user and connection, serialized
 * under short JSON names, and defines how end points compare. In equality, a null or empty server
 * on either side matches any server, while user and connection ids must match exactly.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public class MessageEndPoint
    {
        [JsonPropertyName("sid")]
        public string Server { get; set; }

        [JsonPropertyName("pid")]
        public Guid? UserId { get; set; }

        [JsonPropertyName("cid")]
        public Guid? ConnectionId { get; set; }

        /// <summary>
        /// A null argument gives an end point with every field null, including Server.
        /// </summary>
        public MessageEndPoint(MessageEndPoint messageEndPoint) : 
            this(messageEndPoint?.Server, messageEndPoint?.UserId, messageEndPoint?.ConnectionId)
        { }

        public MessageEndPoint(string server, Guid? userId, Guid? connectionId)
        {
            this.Server = server;
            this.UserId = userId;
            this.ConnectionId = connectionId;
        }

        public MessageEndPoint(Guid? userId): this(string.Empty, userId, null)
        { }

        public MessageEndPoint(): this(string.Empty, null, null)
        { }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is MessageEndPoint))
            {
                return false;
            }

            var endPoint = obj as MessageEndPoint;
            // For example, "" against "s1" passes this server check, while "s1" against "s2"
            // fails.
            if (string.IsNullOrEmpty(this.Server) || string.IsNullOrEmpty(endPoint.Server) ||
                this.Server == endPoint.Server)
            {
                if (this.UserId == endPoint.UserId)
                {
                    return this.ConnectionId == endPoint.ConnectionId;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only the ids feed the hash, which keeps it consistent with the server wildcard in
            // Equals; a null id adds empty text.
            var str = this.UserId.ToString() + this.ConnectionId.ToString();
            return str.GetHashCode();
        }

        public override string ToString()
        {
            return string.Concat(this.ConnectionId.ToString(), "@", this.UserId.ToString(), "@", this.Server);
        }

        public MessageEndPoint ShallowCopy()
        {
            return (MessageEndPoint)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns null for null input instead of an end point with all fields null.
        /// </summary>
        public static MessageEndPoint CreateCopy(MessageEndPoint messageEndPoint)
        {
            if(messageEndPoint == null)
            {
                return null;
            }

            return new MessageEndPoint(messageEndPoint);
        }
    }
}
