namespace Dratavo.Mellerex.Integration.Common
{
    using System;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.User;

    /// <summary>
    /// Interface for event dispatcher.
    /// </summary>
    public interface IEventDispatcher
    {
        /// <summary>
        /// Dispatches the User preference Changeed Event
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <param name="userPreference">Updated User Preference.</param>
        Task SendUserPreferenceChangeEvent(Guid userId, UserPreferenceChangedEvent userPreference);
    }
}
