using Dratavo.Mellerex.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Interfaces
{
    public interface IExternalParticipantSearchService
    {
        Task<IEnumerable<CommonUserEntity>> SearchParticipants(
            string searchString,
            ParticipantType? participantType,
            int? take,
            int? skip,
            Guid? excludeUserId = null);
    }
}
