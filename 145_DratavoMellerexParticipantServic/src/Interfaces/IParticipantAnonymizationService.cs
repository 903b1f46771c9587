using System.Threading.Tasks;

namespace Dratavo.Mellerex.ParticipantService.Interfaces
{
    public interface IParticipantAnonymizationService
    {
        Task AnonymizeParticipants(params string[] externalIds);
    }
}
