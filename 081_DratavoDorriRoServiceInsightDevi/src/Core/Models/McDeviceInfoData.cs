/*
 * Builds a cleaned device-information row from a device model. MAC and IMEI values are reduced to
 * hex characters and kept only when their length fits. A reserved carrier name is blanked, and a
 * missing connection id or memory becomes 0.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models
{
    public class McDeviceInfoData
    {
        public McDeviceInfoData(DeviceModel mc)
        {
            // Matches every character that is not a hex digit; with IgnoreCase, A-F count as hex
            // too.
            var hex = "[^0-9a-f]";
            var options = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace;

            // Null becomes empty before replacing, and the two-second timeout makes a slow match
            // throw RegexMatchTimeoutException. For example, "aa:bb:cc:dd:ee:ff" becomes
            // "aabbccddeeff", which has 12 characters and so is kept.
            var mac = Regex.Replace(mc.MacAddress ?? string.Empty, hex, "", options, System.TimeSpan.FromSeconds(2));
            var isMacValid = mac.Length == 12;

            var ime = Regex.Replace(mc.Imei ?? string.Empty, hex, "", options, System.TimeSpan.FromSeconds(2));
            // Accepted lengths are 15, 14 or 8 characters, or 11 when all are digits; an
            // 11-character value containing a-f fails TryParse and is dropped.
            var isImeValid = ime.Length == 15 || ime.Length == 14 || ime.Length == 8 || (ime.Length == 11 && long.TryParse(ime, out var _));

            var carrier = mc.CellularCarrier ?? string.Empty;
            // Compared in lower case, so "Emergency" matches the reserved list and is stored as
            // empty.
            var isCarrierValid = !reservedCellularCarriers.Contains(carrier.ToLower());

            McDeviceId = mc.McDeviceId;
            McConnectionId = mc.McConnectionId!.GetValueOrDefault();
            DeviceName = mc.DeviceName;
            IMEI_MEID_ESN = isImeValid ? ime : string.Empty;
            SerialNumber = mc.HardwareSerialNumber;
            MACAddress = isMacValid ? mac : string.Empty;
            Manufacturer = mc.Manufacturer;
            Model = mc.Model;
            OSVersion = mc.OSVersion;
            CellularCarrier = isCarrierValid ? carrier : string.Empty;
            TotalMemory = mc.TotalMemory!.GetValueOrDefault();
            PlatformId = mc.PlatformId;
        }

        public string CellularCarrier { get; set; }

        public string DeviceName { get; set; }

        public string IMEI_MEID_ESN { get; set; }

        public string MACAddress { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string OSVersion { get; set; }

        public string SerialNumber { get; set; }

        public long TotalMemory { get; set; }

        public int PlatformId { get; set; }

        public string McDeviceId { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so the carrier check above can
        /// already read this list.
        /// </summary>
        readonly List<string> reservedCellularCarriers = new List<string>() { "emergency" };

        public int McConnectionId { get; set; }
    }
}
