/*
 * Maps a profile type to its configuration name by appending "ProfileConfiguration" to a prefix,
 * so ChatProfile gives "ChatProfileConfiguration". Matching is by exact type, so any other type,
 * subclasses included, throws InvalidOperationException.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class ProfileExtension
{
    public static string GetConfigurationName<T>() where T : BaseProfile
    {
        var type = typeof(T);
        var prefix = type switch
        {
            var t when t == typeof(CallProfile) => "Call",
            var t when t == typeof(ChatProfile) => "Chat",
            var t when t == typeof(RoomProfile) => "Room",
            _ => throw new InvalidOperationException("Invalid type provided")
        };

        return prefix + "ProfileConfiguration";
    }
}
