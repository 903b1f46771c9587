/*
 * Pairs a user identifier with that user's presence status.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Presence;

public class PresenceData
{
    public Guid UserId { get; set; }
    public PresenceStatus Status { get; set; }
}
