/*
 * Pairs one connection's media state with the call and connection it belongs to.
 */
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.CallService.Implementation.Model;

public class CallParticipantMediaStateModel
{
    public Guid CallId { get; set; }
    public Guid ConnectionId { get; set; }
    public CallParticipantMediaState MediaState { get; set; }
}
