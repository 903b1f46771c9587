/*
 * Holds one invitation's caller endpoint, room, call, transaction number and the ids of the
 * invited users.
 */
using Dratavo.Mellerex.Share.Collections;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System;

namespace Dratavo.Mellerex.CallService.Implementation.Services;

public class CallInvitation
{
    public MessageEndPoint Caller { get; set; }
    public Guid RoomId { get; set; }

    public Guid CallId { get; set; }

    public int TransactionId { get; set; }

    /// <summary>
    /// Initialized so that a new invitation starts with an empty, non-null collection.
    /// </summary>
    public ConcurrentCollection<Guid> UserIds { get; set; } = new ConcurrentCollection<Guid>();
}
