/*
 * Groups constants for Bluetooth Low Energy data units; the only one is a 16-bit company
 * identifier.
 */
namespace Infrastructure.Windows.Bluetooth;

internal static class BlePdu
{
    internal const ushort DRATAVO_COMAPNY_ID = 0x113C;
}
