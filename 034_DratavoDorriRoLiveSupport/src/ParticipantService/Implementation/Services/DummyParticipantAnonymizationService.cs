/*
 * Placeholder anonymization service: the anonymize call does nothing, and callers asking for the
 * anonymized participant get null back, so they must handle null.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services
{
	public class DummyParticipantAnonymizationService : IParticipantAnonymizationService
	{
		public Task AnonymizeParticipants(params string[] externalIds)
		{
			return Task.CompletedTask;
		}

		public Task<MellerexParticipant> GetOrCreateAnonymizedParticipant()
		{
			return Task.FromResult<MellerexParticipant>(null);
		}
	}
}
