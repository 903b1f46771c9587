/*
 * Plain data describing a call invitation: the calling endpoint, the room and call, a transaction
 * number and the invited user ids. It holds no logic and is excluded from coverage.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Collections;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;

[ExcludeFromCodeCoverage]
public class CallInvitation
{
    /// <summary>
    /// default! only silences the nullable warning, so Caller is null until it is assigned.
    /// </summary>
    public Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.MessageEndPoint Caller { get; set; } = default!;

    public Guid RoomId { get; set; }

    public Guid CallId { get; set; }

    public int TransactionId { get; set; }

    public ConcurrentCollection<Guid> UserIds { get; set; } = [];
}
