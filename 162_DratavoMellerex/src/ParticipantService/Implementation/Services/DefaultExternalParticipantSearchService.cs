/*
 * Adapts IParticipantService search to the external search interface by forwarding every argument
 * unchanged, keeping only the participant sequence from the returned tuple and dropping the total
 * count.
 */
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.ParticipantService.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    internal class DefaultExternalParticipantSearchService : IExternalParticipantSearchService
    {
        private readonly IParticipantService _participantService;

        public DefaultExternalParticipantSearchService(IParticipantService participantService)
        {
            _participantService = participantService;
        }

        public async Task<IEnumerable<CommonUserEntity>> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip, Guid? excludeUserId = null)
        {
            // Select is lazy, so ToUserEntityExtended runs when the caller enumerates the result,
            // not when this task completes.
            return (await _participantService.SearchParticipants(searchString, participantType, take, skip, excludeUserId)).Item1.Select(r => r.ToUserEntityExtended());
        }
    }
}
