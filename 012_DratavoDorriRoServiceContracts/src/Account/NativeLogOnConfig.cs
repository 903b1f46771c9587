using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.Account;

/// <summary>
/// Whether users sign in on this server's own login page (with a password) instead of the device server's.
/// </summary>
public class NativeLogOnConfig
{
    [ConfigurationSetting("NativeLogOnConfig.Enabled")]
    public bool Enabled { get; set; }
}
