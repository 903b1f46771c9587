/*
 * Maps a profile type to its configuration section name, e.g. CallProfile to
 * "CallProfileConfiguration".
 */
using System;
using Dratavo.Mellerex.Share.Model.Profiles;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class ProfileExtension
    {
        public static string GetConfigurationName<T>() where T : BaseProfile
        {
            var type = typeof(T);

            var name = "";
            // Matching is on the exact type, so subclasses and any other BaseProfile type,
            // BaseServiceProfile included, throw InvalidOperationException.
            if (type == typeof(CallProfile))
            {
                name = "Call";
            }
            else if (type == typeof(ChatProfile))
            {
                name = "Chat";
            }
            else if (type == typeof(RoomProfile))
            {
                name = "Room";
            }
            else
            {
                throw new InvalidOperationException("Invalid type provided");
            }

            return $"{name}ProfileConfiguration";
        }
    }
}
