/*
 * Declares the participant lookup contract: listing all participants, devices or users, finding by
 * ID, external ID or user name, getting or creating by external ID, keeping a participant cache in
 * step with changed or removed users, and a paged search that also returns a total count. Most
 * members return the MellerexParticipant model, while the create and cache members use the shared
 * CommonUserEntity.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces
{
    public interface IParticipantService
    {
        Task<IEnumerable<MellerexParticipant>> GetAllAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// A call with no arguments binds to this parameterless overload rather than the one above,
        /// because C# prefers a candidate whose optional parameters need no default filled in.
        /// </summary>
        Task<IEnumerable<MellerexParticipant>> GetAllAsync();

        Task<IEnumerable<MellerexParticipant>> GetAllExtendedAsync();

        Task<IEnumerable<MellerexParticipant>> GetAllDevices(CancellationToken cancellationToken = default(CancellationToken));

        Task<IEnumerable<MellerexParticipant>> FindDevicesByNameAsync(string deviceName);

        Task<IEnumerable<MellerexParticipant>> GetAllUsers(CancellationToken cancellationToken = default(CancellationToken));

        Task<MellerexParticipant> GetByExternalId(string externalId);

        Task<Guid?> GetParticipantIdByExternalId(string externalId);

        Task<IEnumerable<MellerexParticipant>> GetByIds(IEnumerable<Guid> ids);

        Task<IEnumerable<MellerexParticipant>> GetByIdsExtended(IEnumerable<Guid> ids);

        Task<MellerexParticipant> FindByIdAsync(Guid id);

        Task<MellerexParticipant> FindByUserNameAsync(string userName);

        Task<IEnumerable<MellerexParticipant>> GetByExternalIdsAsync(IEnumerable<string> externalIds);

        /// <summary>
        /// When no type is given, Device is assumed; displayName defaults to null.
        /// </summary>
        Task<CommonUserEntity> GetOrCreateParticipantIdByExternalId(
            string externalId, string displayName = null, ParticipantType type = ParticipantType.Device, CancellationToken cancellationToken = default);

        Task<Guid?> GetCurrentUserMellerexParticipantId(ClaimsPrincipal user);

        /// <summary>
        /// Unlike the update below, removal from the cache is synchronous and returns nothing to
        /// await.
        /// </summary>
        void ClearParticipantCache(IEnumerable<CommonUserEntity> participantsRemoved);
        Task UpdateParticipantCache(IEnumerable<CommonUserEntity> participantsToUpdate);

        Task SynchronizeDeviceNames();

        /// <summary>
        /// The tuple pairs one page of results with a total count, which lets callers page through
        /// matches using take and skip.
        /// </summary>
        Task<(IEnumerable<MellerexParticipant> participants, int totalCount)> SearchParticipants(
            string searchString,
            ParticipantType? participantType,
            int? take,
            int? skip,
            Guid? excludeUserId = null);
        
    }
}
