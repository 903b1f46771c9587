namespace Dratavo.DorriRo.VideoAgent.Configuration.Registry;

/// <summary>
/// Reads and writes connection settings (such as server addresses and the agent's component id
/// for registration with the MobiControl server).
/// </summary>
public interface IConnectionSettingsStore
{
  /// <summary>
  /// Gets a single setting value; returns null if the value is not present.
  /// </summary>
  /// <param name="valueName">The name of the value.</param>
  /// <returns>The value's untyped data, or if the value is not defined in the registry, then null.</returns>
  string GetValue(string valueName);

  /// <summary>
  /// Creates the HKLM registry key if needed and writes a single setting value.
  /// </summary>
  /// <param name="valueName">The name of the value.</param>
  /// <param name="value">The value's untyped data.</param>
  void SetValue(string valueName, string value);
}
