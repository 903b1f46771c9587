/*
 * Contract for sending a user preference change event for the given user ID.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public interface IEventDispatcher
    {
        Task SendUserPreferenceChangeEvent(Guid userId, UserPreferenceChangedEvent userPreference);
    }
}
