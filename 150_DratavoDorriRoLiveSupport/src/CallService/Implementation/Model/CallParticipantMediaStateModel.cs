/*
 * Pairs one participant's media state with its call and connection. MediaState is declared
 * non-null but stays null until it is assigned.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

[ExcludeFromCodeCoverage]
public class CallParticipantMediaStateModel
{
    public Guid CallId { get; set; }
    public Guid ConnectionId { get; set; }
    public CallParticipantMediaState MediaState { get; set; } = null!;
}
