namespace Dratavo.DorriRo.VideoAgent.Configuration.Options;

/// <summary>
/// Options for the MobiControl SDK communication parameters (PDB).
/// </summary>
public sealed class MobiControlPdbDeviceOptions
{
  /// <summary>
  /// The configuration section key.
  /// </summary>
  public const string SectionKey = "Device";

  /// <summary>
  /// The device's name (i.e. <c>CorporateName</c>).
  /// </summary>
  public string DeviceName { get; set; }

  /// <summary>
  /// The Device Id (i.e. <c>BindingName</c>).
  /// </summary>
  public string DeviceId { get; set; }
}
