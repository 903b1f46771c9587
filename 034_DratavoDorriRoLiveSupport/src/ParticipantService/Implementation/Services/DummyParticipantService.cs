/*
 * Placeholder IParticipantService that touches no storage. Single lookups return null, collection
 * lookups return empty arrays, the search returns no rows with a count of 0, and the cache and
 * synchronize methods do nothing. Cancellation tokens are ignored.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System.Security.Claims;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services
{
	public class DummyParticipantService : IParticipantService
	{
		/// <summary>
		/// Nothing is cached here, so there is nothing to clear.
		/// </summary>
		public void ClearParticipantCache(IEnumerable<CommonUserEntity> participantsRemoved)
		{
		}

		public Task<MellerexParticipant> FindByIdAsync(Guid id)
		{
			// Callers must be ready for null, because no participant is ever found.
			return Task.FromResult<MellerexParticipant>(null);
		}

		public Task<MellerexParticipant> FindByUserNameAsync(string userName)
		{
			return Task.FromResult<MellerexParticipant>(null);
		}

		public Task<IEnumerable<MellerexParticipant>> FindDevicesByNameAsync(string deviceName)
		{
			// An empty array is returned instead of null so that callers can enumerate it safely.
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetAllAsync(
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetAllAsync()
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetAllDevices(
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetAllExtendedAsync()
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetAllUsers(
			CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<MellerexParticipant> GetByExternalId(string externalId)
		{
			return Task.FromResult<MellerexParticipant>(null);
		}

		public Task<IEnumerable<MellerexParticipant>> GetByExternalIdsAsync(IEnumerable<string> externalIds)
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetByIds(IEnumerable<Guid> ids)
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		public Task<IEnumerable<MellerexParticipant>> GetByIdsExtended(IEnumerable<Guid> ids)
		{
			return Task.FromResult<IEnumerable<MellerexParticipant>>(new MellerexParticipant[] { });
		}

		/// <summary>
		/// A null id means no participant was found for the principal, whatever claims it carries.
		/// </summary>
		public Task<Guid?> GetCurrentUserMellerexParticipantId(ClaimsPrincipal user)
		{
			return Task.FromResult<Guid?>(null);
		}

		/// <summary>
		/// Despite the name, nothing is created: the result is always null, whatever type or
		/// display name is passed.
		/// </summary>
		public Task<CommonUserEntity> GetOrCreateParticipantIdByExternalId(string externalId,
		string displayName, ParticipantType type,
		CancellationToken cancellationToken = default(CancellationToken))
		{
			return Task.FromResult<CommonUserEntity>(null);
		}

		public Task<Guid?> GetParticipantIdByExternalId(string externalId)
		{
			return Task.FromResult<Guid?>(null);
		}

		public Task<(IEnumerable<MellerexParticipant>, int)> SearchParticipants(string searchString,
			ParticipantType? participantType, int? take, int? skip, Guid? excludeUserId = null)
		{
			// The total of 0 matches the empty list, so paging callers see no more pages.
			return Task.FromResult<(IEnumerable<MellerexParticipant>, int)>(
				(new MellerexParticipant[] { }, 0)
			);
		}

		/// <summary>
		/// Returns a task that has already finished, so awaiting it never waits.
		/// </summary>
		public Task SynchronizeDeviceNames()
		{
			return Task.CompletedTask;
		}

		public Task UpdateParticipantCache(IEnumerable<CommonUserEntity> participantsToUpdate)
		{
			return Task.CompletedTask;
		}
	}
}
