/*
 * Converts a chat configuration into the MobiControl contract, copying its two settings and
 * passing a constructor flag chosen from the target version.
 */
using Dratavo.HelpDesk.Service.Contracts.Chat;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Utils;

public static class ChatConfigurationExtensions
{
    private static readonly Version _minVersionSupportsChannelFlag = new(2025, 1);

    /// <summary>
    /// The flag is true when mcVersion is null or below 2025.1. For example, 2024.4 gives true,
    /// while 2025.1 or later gives false.
    /// </summary>
    public static McChatConfiguration ToMobiControlContract(this ChatConfiguration chatConfiguration, Version? mcVersion = null) =>
        new(mcVersion is null || mcVersion < _minVersionSupportsChannelFlag)
        {
            IsEnabled = chatConfiguration.IsEnabled,
            SupportChannel = chatConfiguration.SupportChannel
        };
}
