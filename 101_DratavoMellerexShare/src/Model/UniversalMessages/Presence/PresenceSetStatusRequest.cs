/*
 * Message body carrying an optional presence status, which may be null.
 */
using Dratavo.Mellerex.Share.Model.Presence;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Presence
{
    public class PresenceSetStatusRequest : MellerexMessage
    {
        public PresenceStatus? Status { get; set; }
    }
}
