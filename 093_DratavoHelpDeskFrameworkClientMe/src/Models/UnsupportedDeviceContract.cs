namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

/// <summary>
/// This contract does not have any properties because it is just a placeholder.
/// </summary>
public class UnsupportedDeviceContract
{
}
