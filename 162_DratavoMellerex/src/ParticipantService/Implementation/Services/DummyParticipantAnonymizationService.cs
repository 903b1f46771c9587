using Dratavo.Mellerex.ParticipantService.Interfaces;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    /// <summary>
    /// Dummy Participant Anonymization Service
    /// </summary>
    public class DummyParticipantAnonymizationService : IParticipantAnonymizationService
    {
        /// <summary>
        /// Anonymize given participants
        /// </summary>
        /// <param name="externalIds">External participant ids</param>
        public Task AnonymizeParticipants(params string[] externalIds)
        {
            return Task.CompletedTask;
        }
    }
}
