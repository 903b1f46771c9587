/*
 * Manufacturer and model strings, filled by WindowsUtil.GetSystemDetails from the registry; both
 * default to empty.
 */
namespace MibeRen.Models;

public class SystemData
{
    public string Manufacturer { get; set; } = "";
    public string Model { get; set; } = "";
}
