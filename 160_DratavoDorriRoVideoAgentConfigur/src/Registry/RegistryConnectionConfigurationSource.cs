using Microsoft.Extensions.Configuration;

namespace Dratavo.DorriRo.VideoAgent.Configuration.Registry;

/// <summary>
/// A <see cref="IConfigurationSource"/> that exposes registry-based connection settings as configuration keys.
/// </summary>
public sealed class RegistryConnectionConfigurationSource : IConfigurationSource
{
  /// <summary>
  /// The settings store to read from. When <see langword="null"/>, a default
  /// <see cref="ConnectionSettingsStore"/> is used when the source is built.
  /// </summary>
  public IConnectionSettingsStore SettingsStore { get; set; }

  /// <inheritdoc />
  public IConfigurationProvider Build(IConfigurationBuilder builder)
    => new RegistryConnectionConfigurationProvider(SettingsStore ?? new ConnectionSettingsStore());
}
