/*
 * Declares asynchronous operations to anonymize participants by external ID and to get or create a
 * single anonymized participant.
 */
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces
{
    public interface IParticipantAnonymizationService
    {
        Task AnonymizeParticipants(params string[] externalIds);

        Task<MellerexParticipant> GetOrCreateAnonymizedParticipant();
    }
}
