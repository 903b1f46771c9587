/*
 * A user entity extended with per-call details: server, connection id, hold and recording flags,
 * join time and media state.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallUser : UserEntity
{
    public string Server { get; set; }
    public Guid ConnectionId { get; set; }
    public bool OnHold { get; set; }
    public bool IsClientRecording { get; set; }
    public long JoinTime { get; set; }
    public CallParticipantMediaState MediaState { get; set; }
}
