namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils
{
    using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
    using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;

    /// <summary>
    /// Represents the utility methods for retrieving and updating operator enquiry preferences.
    /// </summary>
    internal static class PreferenceExtensions
    {
        /// <summary>
        /// Converts an entity value to DTO for API exchange.
        /// </summary>
        /// <param name="preference">The preference entity object.</param>
        /// <returns>Returns the converted DTO value.</returns>
        internal static MellerexUserPreference ToContract(this ParticipantPreference preference)
        {
            // Copies only the three shared flags; the entity's other fields do not appear in the
            // contract.
            return new MellerexUserPreference()
            {
                MuteSupportRequestNotifications = preference.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = preference.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = preference.SupportRequestDynamicUpdate
            };
        }

        /// <summary>
        /// Converts a preference DTO to a corresponding entity object.
        /// </summary>
        /// <param name="preference">The preference whose value is to be converted to Entity.</param>
        /// <returns>Returns the converted preference in entity form.</returns>
        internal static ParticipantPreference ToEntity(this MellerexUserPreference preference)
        {
            // Builds a fresh entity holding only these three flags, so any other fields keep their
            // defaults and must be set by the caller before saving.
            return new ParticipantPreference()
            {
                MuteSupportRequestNotifications = preference.MuteSupportRequestNotifications,
                RemoveRcSessionOnBrowserClosure = preference.RemoveRcSessionOnBrowserClosure,
                SupportRequestDynamicUpdate = preference.SupportRequestDynamicUpdate

            };
        }
    }
}
