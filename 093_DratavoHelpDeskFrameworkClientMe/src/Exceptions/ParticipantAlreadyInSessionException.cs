/*
 * Conflict-type exception reporting that a participant is already in a session. It carries the
 * participant's ID, an optional device ID and the session kind for whoever catches it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Enums;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class ParticipantAlreadyInSessionException : ConflictingRequestException
{
    public Guid ParticipantId { get; set; }
    public string? DeviceId { get; set; }
    public ChatSessionTypes ChatSessionType { get; set; }

    public ParticipantAlreadyInSessionException()
    {
    }

    public ParticipantAlreadyInSessionException(string message)
        : base(message)
    {
    }

    public ParticipantAlreadyInSessionException(string message, Exception inner) 
        : base(message, inner)
    {
    }

    protected ParticipantAlreadyInSessionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    /// <summary>
    /// Only this constructor sets ParticipantId and DeviceId, and it always uses the same fixed
    /// message. ChatSessionType keeps its default, Adhoc (0), unless a caller sets it afterwards.
    /// </summary>
    public ParticipantAlreadyInSessionException(Guid participantId, string? deviceId) 
        : base("Invalid - existing room from another technician")
    {
        ParticipantId = participantId;
        DeviceId = deviceId;
    }
}
