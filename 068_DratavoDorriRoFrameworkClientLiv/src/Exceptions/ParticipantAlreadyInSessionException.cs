/*
 * Exception for a participant that is already in a session, derived from
 * ConflictingRequestException. Its properties carry the participant id, the device id and the
 * session type, so code that catches it can report which session conflicts.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Enums;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Exceptions;

[Serializable]
[ExcludeFromCodeCoverage]
public class ParticipantAlreadyInSessionException : ConflictingRequestException
{
    public Guid ParticipantId { get; set; }

    public string? DeviceId { get; set; }

    public ChatSessionTypes ChatSessionType { get; set; }

    public ParticipantAlreadyInSessionException() : base()
    {
    }

    public ParticipantAlreadyInSessionException(string message) : base(message)
    {
    }

    public ParticipantAlreadyInSessionException(string message, Exception inner) :
        base(message, inner)
    {
    }

    /// <summary>
    /// Sets only the two ids and a fixed message; ChatSessionType stays Adhoc (0) unless it is
    /// assigned afterwards.
    /// </summary>
    public ParticipantAlreadyInSessionException(Guid participantId, string? deviceId)
        : base("Invalid - existing room from another technician")
    {
        ParticipantId = participantId;
        DeviceId = deviceId;
    }
}
