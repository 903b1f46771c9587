using Dratavo.Mellerex.Share.Model.Users;
using System;

namespace Dratavo.Mellerex.ParticipantService.Model
{
    public class MellerexParticipant
    {
        public Guid Id { get; set; }
        public string ExternalId { get; set; }
        public string DisplayName { get; set; }
        public virtual ParticipantType Type { get; set; }
    }
}
