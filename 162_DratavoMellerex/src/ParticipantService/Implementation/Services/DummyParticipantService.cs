using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    /// <summary>
    /// Dummy Mellerex Participant Service.
    /// </summary>
    public class DummyParticipantService : IParticipantService
    {
        /// <summary>
        /// Returns Mellerex User's Extended Details.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetAllExtendedAsync()
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Find the User by their Mellerex Identifier.
        /// </summary>
        public Task<MellerexParticipant> FindByIdAsync(Guid id)
        {
            return Task.FromResult((MellerexParticipant)null);
        }

        /// <summary>
        /// Find the User by their username.
        /// </summary>
        public Task<MellerexParticipant> FindByUserNameAsync(string userName)
        {
            return Task.FromResult((MellerexParticipant)null);
        }

        /// <summary>
        /// Find Devices by name
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> FindDevicesByNameAsync(string deviceName)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns Mellerex User's Details.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns Mellerex User's Details.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetAllAsync()
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Gets extended details of all Devices.
        /// </summary>       
        public Task<IEnumerable<MellerexParticipant>> GetAllDevices(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Gets extended details of all Users.
        /// </summary>       
        public Task<IEnumerable<MellerexParticipant>> GetAllUsers(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns Mellerex User's detail by external Id.
        /// </summary>
        public Task<MellerexParticipant> GetByExternalId(string externalId)
        {
            return Task.FromResult((MellerexParticipant)null);
        }

        /// <summary>
        /// Find the User by their external ids.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetByExternalIdsAsync(IEnumerable<string> externalIds)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns list of ids.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetByIds(IEnumerable<Guid> ids)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns list of extended details for ids.
        /// </summary>
        public Task<IEnumerable<MellerexParticipant>> GetByIdsExtended(IEnumerable<Guid> ids)
        {
            return Task.FromResult(Array.Empty<MellerexParticipant>().AsEnumerable());
        }

        /// <summary>
        /// Returns Mellerex Participant Id for the user.
        /// </summary>
        public Task<Guid?> GetCurrentUserMellerexParticipantId(ClaimsPrincipal user)
        {
            return Task.FromResult((Guid?)null);
        }

        /// <summary>
        /// Returns an Mellerex Participant Id for the user by their external id.
        /// If the user is not already an Mellerex Participant, a new Participant will be created.
        /// </summary>
        public Task<CommonUserEntity> GetOrCreateParticipantIdByExternalId(string externalId, string displayName, ParticipantType type, CancellationToken cancellationToken = default)
        {
            return Task.FromResult((CommonUserEntity)null);
        }

        /// <summary>
        /// Returns the Mellerex Participant Id corresponding to the given external id.
        /// </summary>
        public Task<Guid?> GetParticipantIdByExternalId(string externalId)
        {
            return Task.FromResult((Guid?)null);
        }

        /// <summary>
        /// Search for Participants (users and devices) by user name, display name.
        /// </summary>
        public Task<(IEnumerable<MellerexParticipant>, int)> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip,
            Guid? excludeUserId = default)
        {
            return Task.FromResult((Array.Empty<MellerexParticipant>().AsEnumerable(), 0));
        }

        /// <summary>
        /// Synchronize device names from room service
        /// </summary>
        public Task SynchronizeDeviceNames()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update participant cache locally
        /// </summary>
        public Task UpdateParticipantCache(IEnumerable<CommonUserEntity> participantsToUpdate)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clear participant cache
        /// </summary>
        public void ClearParticipantCache(IEnumerable<CommonUserEntity> participantsRemoved)
        {
            return;
        }
    }
}
