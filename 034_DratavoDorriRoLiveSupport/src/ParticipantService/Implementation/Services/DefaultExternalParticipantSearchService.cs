/*
 * Passes a participant search on to IParticipantService and turns the matching participants into
 * CommonUserEntity objects with ToUserEntityExtended.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services
{
	internal class DefaultExternalParticipantSearchService : IExternalParticipantSearchService
	{
		private readonly IParticipantService _participantService;

		public DefaultExternalParticipantSearchService(IParticipantService participantService)
		{
			_participantService = participantService;
		}

		/// <summary>
		/// excludeUserId is passed on, so that user is left out of the results.
		/// </summary>
		public async Task<IEnumerable<CommonUserEntity>> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip, Guid? excludeUserId = default)
		{
			var participants = await _participantService.SearchParticipants(searchString, participantType, take, skip, excludeUserId);
			// Item1 holds the page of participants and Item2 holds the total count, which is
			// dropped here. Select is deferred, so the mapping runs only when the caller
			// enumerates the result.
			return participants.Item1.Select(r => r.ToUserEntityExtended());
		}
	}
}
