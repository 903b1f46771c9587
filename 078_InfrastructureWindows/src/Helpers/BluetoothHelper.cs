/*
 * Turns a BLE advertisement's manufacturer data into a hex device id built from every byte after
 * the first.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Security.Cryptography;

namespace Infrastructure.Windows.Helpers;

// https://learn.microsoft.com/en-us/windows/uwp/devices-sensors/ble-beacon
public class BluetoothHelper
{
    public BluetoothHelper()
    {
    }

    public static string? ExtractDeviceId(BluetoothLEAdvertisement advertisement)
    {
        // Only the first manufacturer section is read; an advertisement with none yields null.
        var mfData = advertisement.ManufacturerData.FirstOrDefault();
        
        if (mfData != null)
        {
            return DecodeManufacturerData(mfData);
        }

        return null;
    }
    
    public static string DecodeManufacturerData(BluetoothLEManufacturerData mfData)
    {
        CryptographicBuffer.CopyToByteArray(mfData.Data, out var dataArr);

        // 61 DD CC BB AA 00 00 00 00 00 00

        var isAniv2 = (dataArr[0] & 0x10) != 0; // 16 (00010000) - anivback

        // BitConverter gives "0A-1B" for bytes 0A 1B, and removing the dashes leaves "0A1B".
        var hexAddr = BitConverter.ToString(dataArr.Skip(1).ToArray()).Replace("-", "");

        // With bit 0x10 of the first byte set, one leading zero is cut, turning "0A1B" into "A1B".
        if (isAniv2 && hexAddr.StartsWith('0'))
        {
            hexAddr = hexAddr[1..];
        }
        
        return hexAddr;
    }
}
