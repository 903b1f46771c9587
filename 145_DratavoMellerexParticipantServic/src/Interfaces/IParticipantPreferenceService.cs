/*
 * Declares asynchronous read and update of participant preferences, plus a get and set keyed by
 * user ID whose names mark them as cached copies.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces
{
    public interface IParticipantPreferenceService
    {
        Task<ParticipantPreference> GetMellerexUserPreferences();

        Task<ParticipantPreference> UpdateMellerexUserPreferences(ParticipantPreference mellerexUserPreference);

        Task<ParticipantPreference> GetCachedUserPreferences(Guid userId);

        Task SetCachedUserPreference(Guid userId, ParticipantPreference userPreference);
    }
}
