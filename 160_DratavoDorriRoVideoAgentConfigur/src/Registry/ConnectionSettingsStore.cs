using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Dratavo.DorriRo.VideoAgent.Configuration.Registry;

/// <summary>
/// Stores device/service identity and connection settings (server addresses, component id) in the
/// 32-bit view of the Local Machine registry hive. The key lives under
/// <c>HKLM\SOFTWARE\WOW6432Node\DRATAVO\DorriRo\VideoAgent\Connection</c>.
/// </summary>
/// <remarks>
/// In the registry each tree and subtree are separated by '\'. The final token in the path
/// is the value name and is not itself a tree node.
/// <example>
/// With a key like <c>HKLM\A\B\C</c>, then <c>HKLM</c> is the registry hive (the root-level node).
/// <c>A</c> and <c>B</c> are tree levels. <c>C</c> is part of the path but is identified as
/// the name of the value data in branch <c>A\B</c>.
/// </example>
/// </remarks>
public sealed class ConnectionSettingsStore : IConnectionSettingsStore
{
  /// <summary>
  /// Path to the registry subtree holding the agent's connection settings (server addresses
  /// and component id), under the Local Machine hive. Note that the connection settings key
  /// differs from the part of the tree that holds those values.
  /// </summary>
  public const string KeyPath = @"SOFTWARE\DRATAVO\DorriRo\VideoAgent\Connection";

  /// <summary>
  /// Unqualified name of the registry <b>value data</b> that holds the list of MobiControl server
  /// addresses.
  /// </summary>
  public const string ServerAddressesValueName = "ServerAddresses";

  /// <summary>
  /// Unqualified name of the registry <b>value data</b> that holds the agent's component id.
  /// </summary>
  public const string ComponentIdValueName = "ComponentId";

  /// <summary>
  /// Unqualified name of the registry <b>value data</b> that holds the server authentication token.
  /// </summary>
  /// <remarks>
  /// It is a plaintext identifier and needs to be encrypted using DPAPI, see `TokenProtector`.
  /// </remarks>
  public const string TokenValueName = "Token";

  /// <summary>
  /// Full registry location of the settings key, for logging and diagnostics only.
  /// </summary>
  public const string FullKeyPath = @"HKLM\SOFTWARE\WOW6432Node\DRATAVO\DorriRo\VideoAgent\Connection";

  /// <inheritdoc />
  public string GetValue(string valueName)
  {
    // Checked before the platform test, so a blank name throws on every OS.
    ArgumentException.ThrowIfNullOrWhiteSpace(valueName);

    // Off Windows there is no registry, so null lets the configuration provider skip the value
    // instead of failing.
    if (!OperatingSystem.IsWindows())
      return null;

    // Must use the same 32-bit view as SetValue, or reads and writes would address different keys.
    using var baseKey = OpenBaseKey();
    using var settingsKey = baseKey.OpenSubKey(KeyPath, writable: false);

    // A missing key yields null, as does a missing value under an existing key.
    if (settingsKey is null)
      return null;

    // Non-string registry data comes back as its ToString text; an absent value gives null.
    return settingsKey.GetValue(valueName)?.ToString();
  }

  /// <inheritdoc />
  public void SetValue(string valueName, string value)
  {
    ArgumentException.ThrowIfNullOrWhiteSpace(valueName);
    ArgumentNullException.ThrowIfNull(value);

    if (!OperatingSystem.IsWindows())
      throw new PlatformNotSupportedException("Writing connection settings requires the Windows registry.");

    using var baseKey = OpenBaseKey();

    // Creates a key if it does not exist
    using var settingsKey = baseKey.CreateSubKey(KeyPath, writable: true);

    if (settingsKey is null)
      throw new InvalidOperationException($"Failed to create or open registry key {FullKeyPath}");

    // Always written as REG_SZ, so GetValue reads it back as a plain string.
    settingsKey.SetValue(valueName, value, RegistryValueKind.String);
  }

  /// <summary>
  /// Opens the 32-bit registry hive from LocalMachine, same as WOW64.
  /// </summary>
  /// <returns>An open registry handle.</returns>
  /// <remarks>If we didn't specify the 32-bit view, then the base key of
  /// <see cref="RegistryView.Default"/> would use Registry64, i.e. not WOW64.
  /// </remarks>
  [SupportedOSPlatform("windows")]
  private static RegistryKey OpenBaseKey() =>
    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
}
