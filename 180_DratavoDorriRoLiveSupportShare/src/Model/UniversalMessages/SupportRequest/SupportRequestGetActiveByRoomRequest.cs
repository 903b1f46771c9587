/*
 * Message body that lists the room Guids to query for active support requests.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestGetActiveByRoomRequest : MellerexMessage
{
    public IEnumerable<Guid> RoomIds { get; set; }
}
