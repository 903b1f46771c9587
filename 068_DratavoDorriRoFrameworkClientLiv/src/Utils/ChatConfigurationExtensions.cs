/*
 * Maps a chat configuration to the client contract, passing the constructor a flag derived from
 * the server version.
 */
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Service.Contracts.Chat;

namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Utils;

public static class ChatConfigurationExtensions
{
    private static readonly Version MobiControlChatDeprecatedVersion = new Version(2025, 1);

    public static McChatConfiguration ToMobiControlContract(
        this ChatConfiguration chatConfiguration,
        Version? mcVersion = null)
    {
        // True when the version is null or below 2025.1: 2024.3 gives true, while 2025.1 or 2025.2
        // gives false.
        return new McChatConfiguration(mcVersion is null || mcVersion < MobiControlChatDeprecatedVersion)
        {
            IsEnabled = chatConfiguration.IsEnabled,
            SupportChannel = chatConfiguration.SupportChannel
        };
    }
}
