/*
 * Declares an asynchronous search that returns shared user entities matching a search string, with
 * an optional type filter, paging values and one user ID to exclude.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces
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
