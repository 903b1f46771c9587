using Microsoft.Extensions.Configuration;

namespace Dratavo.DorriRo.VideoAgent.Configuration.Registry;

/// <summary>
/// Extension methods to add the registry-backed connection configuration source.
/// </summary>
public static class RegistryConnectionConfigurationExtensions
{
  /// <summary>
  /// Adds the connection settings stored in the registry (<see cref="ConnectionSettingsStore.FullKeyPath"/>)
  /// to the configuration builder, so values like
  /// <see cref="ConnectionSettingsStore.ServerAddressesValueName"/> and
  /// <see cref="ConnectionSettingsStore.ComponentIdValueName"/> are read from the Windows registry.
  /// </summary>
  /// <param name="builder">The configuration builder.</param>
  /// <param name="settingsStore">
  /// The settings store to read from. If <see langword="null"/>, a default
  /// <see cref="ConnectionSettingsStore"/> reading from the local machine is used.
  /// </param>
  /// <returns>The same builder, for chaining.</returns>
  public static IConfigurationBuilder AddRegistryConnectionSettings(
      this IConfigurationBuilder builder,
      IConnectionSettingsStore settingsStore = null)
  {
    // A null settingsStore is allowed and resolved later, when the source is built.
    ArgumentNullException.ThrowIfNull(builder);

    // Configuration sources added later override earlier ones for the same key. Registry values
    // therefore win over sources added before this call and lose to sources added after it.
    return builder.Add(new RegistryConnectionConfigurationSource
    {
      SettingsStore = settingsStore
    });
  }
}
