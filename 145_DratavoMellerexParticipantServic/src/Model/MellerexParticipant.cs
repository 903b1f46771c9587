/*
 * Base participant with ID, external ID, display name and a virtual Type that derived participant
 * classes may override.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model
{
    public class MellerexParticipant
    {
        public Guid Id { get; set; }
        public string ExternalId { get; set; }
        public string DisplayName { get; set; }
        public virtual ParticipantType Type { get; set; }
    }
}
