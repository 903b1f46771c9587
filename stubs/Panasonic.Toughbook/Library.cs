// Stand-in for the vendor's Panasonic.Toughbook.Library (machine information; not served): the model number
// PanasonicSocket reports as the battery's part number, read from the machine's DMI product name.
namespace Panasonic.Toughbook.Library;

public static class Library
{
    public static string ModelNumber =>
        File.Exists("/sys/class/dmi/id/product_name") ? File.ReadAllText("/sys/class/dmi/id/product_name").Trim() : string.Empty;
}
