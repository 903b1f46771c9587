using Microsoft.Extensions.Configuration;

namespace Dratavo.DorriRo.VideoAgent.Configuration.Registry;

/// <summary>
/// Reads connection settings (such as server addresses and the agent's component id) from the registry via
/// <see cref="IConnectionSettingsStore"/>.
/// </summary>
public sealed class RegistryConnectionConfigurationProvider : ConfigurationProvider
{
  private readonly IConnectionSettingsStore _settingsStore;

  /// <param name="settingsStore">The settings store to read from.</param>
  public RegistryConnectionConfigurationProvider(IConnectionSettingsStore settingsStore)
  {
    ArgumentNullException.ThrowIfNull(settingsStore);
    _settingsStore = settingsStore;
  }

  /// <inheritdoc />
  public override void Load()
  {
    // Keys become "Connection:<name>", matching ConnectionOptions.SectionKey so the section binds
    // to ConnectionOptions.
    SetIfPresent(ConnectionSettingsStore.ServerAddressesValueName);
    SetIfPresent(ConnectionSettingsStore.ComponentIdValueName);
    // The token is passed on as stored, possibly still "dpapi:"-prefixed; TokenProtector.Unprotect
    // turns it back into plaintext.
    SetIfPresent(ConnectionSettingsStore.TokenValueName);
  }

  private void SetIfPresent(string valueName)
  {
    var value = _settingsStore.GetValue(valueName);

    // Missing or empty values set no key, so a value from an earlier source is not blanked out.
    if (!string.IsNullOrEmpty(value))
      Set("Connection:" + valueName, value);
  }
}
