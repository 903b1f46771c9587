/*
 * Maps participant preferences between the persisted entity and the client contract. The same
 * three notification and session flags are copied in each direction, and every call creates a new
 * object.
 */
using Dratavo.HelpDesk.Framework.Client.Mellerex.Models;
using Dratavo.Mellerex.ParticipantService.Model;

namespace Dratavo.Mellerex.Integration.Xds.Utils
{
    internal static class PreferenceExtensions
    {
        /// <summary>
        /// Being an extension method, it throws NullReferenceException on a null preference. Any
        /// other members of the new contract keep their default values.
        /// </summary>
        internal static MellerexUserPreference ToContract(this ParticipantPreference preference) => new()
        {
            MuteSupportRequestNotifications = preference.MuteSupportRequestNotifications,
            RemoveRcSessionOnBrowserClosure = preference.RemoveRcSessionOnBrowserClosure,
            SupportRequestDynamicUpdate = preference.SupportRequestDynamicUpdate
        };

        internal static ParticipantPreference ToEntity(this MellerexUserPreference preference) => new()
        {
            MuteSupportRequestNotifications = preference.MuteSupportRequestNotifications,
            RemoveRcSessionOnBrowserClosure = preference.RemoveRcSessionOnBrowserClosure,
            SupportRequestDynamicUpdate = preference.SupportRequestDynamicUpdate
        };
    }
}
