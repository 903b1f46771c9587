/*
 * Converts between the service's participant model and the shared user entity by copying id,
 * display name and external id. The participant-type enum is translated between the shared model
 * and the data-access layer.
 */
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.ParticipantService.Utils
{
    public static class MellerexParticipantExtension
    {
        /// <summary>
        /// A null entity returns null. Shared types other than Phone and AAD map to the data-access
        /// enum's default value.
        /// </summary>
        public static MellerexParticipant ToMellerexParticipant(this CommonUserEntity user)
        {
            if (user == null)
            {
                return default;
            }
            return new MellerexParticipant
            {
                Id = user.UserId,
                DisplayName = user.UserName,
                ExternalId = user.ExternalId,
                Type = user.Type switch
                {
                    ParticipantType.Phone => DataAccess.Ado.ParticipantType.Phone,
                    ParticipantType.AAD => DataAccess.Ado.ParticipantType.AAD,
                    _ => default
                },
            };
        }

        /// <summary>
        /// A null participant returns null. Data-access types other than Phone and AAD become
        /// Unknown.
        /// </summary>
        public static CommonUserEntity ToUserEntity(this MellerexParticipant user)
        {
            if (user == null) {
                return default;
            }
            return new CommonUserEntity
            {
                UserId = user.Id,
                UserName = user.DisplayName,
                ExternalId = user.ExternalId,
                Type = user.Type switch
                {
                    DataAccess.Ado.ParticipantType.Phone => ParticipantType.Phone,
                    DataAccess.Ado.ParticipantType.AAD => ParticipantType.AAD,
                    _ => ParticipantType.Unknown,
                },
            };
        }
    }
}
