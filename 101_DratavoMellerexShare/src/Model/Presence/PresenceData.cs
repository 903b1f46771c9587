/*
 * Presence status of one user, keyed by user id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.Presence
{
    public class PresenceData
    {
        public Guid UserId { get; set; }
        public PresenceStatus Status { get; set; }
    }
}
