/*
 * Converts between the participant models and the shared user entities. The base mapping copies
 * only ID, external ID, name and type; the extended mapping checks the runtime subclass and
 * dispatches to the technician or device overload so their extra fields reach the matching entity
 * subclass. Mapping back always yields the base model.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils
{
    public static class MellerexParticipantExtension
    {
        public static CommonUserEntity ToUserEntity(this MellerexParticipant participant)
        {
            return new CommonUserEntity
            {
                UserId = participant.Id,
                ExternalId = participant.ExternalId,
                UserName = participant.DisplayName,
                Type = participant.Type
            };
        }

        /// <summary>
        /// Needed because extension methods bind at compile time: ToUserEntity on a variable typed
        /// MellerexParticipant picks the base overload even for a subclass instance. Any other
        /// runtime type, including a plain MellerexParticipant, ends in the throw.
        /// </summary>
        public static CommonUserEntity ToUserEntityExtended(this MellerexParticipant participant)
        {
            if (participant is TechnicianParticipant technicianParticipant)
            {
                // The pattern variable is statically a TechnicianParticipant, so this resolves to
                // the technician overload below rather than the base one.
                return technicianParticipant.ToUserEntity();
            }

            if (participant is DeviceParticipant deviceParticipant)
            {
                return deviceParticipant.ToUserEntity();
            }

            throw new InvalidOperationException(String.Format("Invalid participant type: {0}", participant.Type));
        }

        public static CommonUserEntity ToUserEntity(this TechnicianParticipant participant)
        {
            return new TechnicianUserEntity
            {
                UserId = participant.Id,
                ExternalId = participant.ExternalId,
                UserName = participant.DisplayName,
                Type = participant.Type,
                FirstName = participant.FirstName,
                LastName = participant.LastName,
                Email = participant.Email
            };
        }

        /// <summary>
        /// The device's GroupPath is copied into the entity's Path property.
        /// </summary>
        public static CommonUserEntity ToUserEntity(this DeviceParticipant participant)
        {
            return new DeviceUserEntity
            {
                UserId = participant.Id,
                ExternalId = participant.ExternalId,
                UserName = participant.DisplayName,
                Type = participant.Type,
                OsVersion = participant.OsVersion,
                McConnectionId = participant.McConnectionId,
                FamilyId = participant.FamilyId,
                IsAgentOnline = participant.IsAgentOnline,
                Path = participant.GroupPath
            };
        }

        /// <summary>
        /// Always builds a base MellerexParticipant, so technician or device fields on the entity
        /// are not carried over.
        /// </summary>
        public static MellerexParticipant ToMellerexParticipant(this CommonUserEntity participant)
        {
            return new MellerexParticipant
            {
                Id = participant.UserId,
                ExternalId = participant.ExternalId,
                DisplayName = participant.UserName,
                Type = participant.Type
            };
        }
    }
}
