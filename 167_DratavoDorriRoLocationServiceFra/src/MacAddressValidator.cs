using System;
using System.Net.NetworkInformation;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// Macaddress Validator
/// </summary>
public static class MacAddressValidator
{
    /// <summary>
    /// A MAC address (EUI-48) is six bytes; longer forms such as EUI-64 are rejected.
    /// </summary>
    private static readonly byte MacAddressLengthInBytes = 6;

    /// <summary>
    /// Returns the valid AccessPoint Mac Address.
    /// </summary>
    /// <param name="macAddress">To be validated.</param>
    /// <returns>Given the valid AccessPoint Mac Address.</returns>
    public static string GetValidOrDefault(this string macAddress)
    {
        // Result is lowercase hex without separators, or empty on a parse failure or a length
        // other than six bytes.
        return PhysicalAddress.TryParse(macAddress, out PhysicalAddress? address) && IsValid(address)
            ? address.ToString().ToLowerInvariant()
            : string.Empty;
    }

    /// <summary>
    /// Validate the AccessPoint Mac Address.
    /// </summary>
    /// <param name="macAddress">To be validated.</param>
    /// <returns>Result of allowed mac address.</returns>
    public static bool Validate(string macAddress)
    {
        return PhysicalAddress.TryParse(macAddress, out PhysicalAddress? address) && IsValid(address);
    }

    /// <summary>
    /// Returns null for blank or unparsable input; the byte count is not checked here.
    /// </summary>
    public static byte[]? ConvertToBytes(this string? macAddress)
    {
        return !string.IsNullOrWhiteSpace(macAddress) && PhysicalAddress.TryParse(macAddress.Replace(":", "-"), out PhysicalAddress? mac) ? mac.GetAddressBytes() : null;
    }

    public static string ConvertToDisplayString(this byte[] macAddress)
    {
        // BitConverter joins bytes with '-' in uppercase; e.g. {0xAA, 0x0B} gives "AA:0B".
        return BitConverter.ToString(macAddress).Replace("-", ":");
    }

    public static string ConvertToString(byte[] macAddress)
    {
        // Round-trips through parsing so the output matches GetValidOrDefault, e.g.
        // AA:BB:CC:DD:EE:FF becomes "aabbccddeeff".
        string macAddressString = ConvertToDisplayString(macAddress);
        return GetValidOrDefault(macAddressString);
    }

    private static bool IsValid(PhysicalAddress mac)
    {
        return mac.GetAddressBytes().Length == MacAddressLengthInBytes;
    }
}
