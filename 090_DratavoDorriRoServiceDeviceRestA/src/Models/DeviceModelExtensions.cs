/*
 * Builds composite device ids from the fixed prefix, a connection id and a device id, parses such
 * ids back into their two parts, and copies device records between the storage type and the API
 * model. Generation and parsing share one format pattern and one prefix, so changing either
 * constant changes both the ids produced and the ids accepted.
 */
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
    public static class DeviceModelExtensions
    {
        private const string EmcPrefix = "eMC";
        /// <summary>
        /// The placeholders are prefix, connection id and device id: connection 7 and device "abc"
        /// give "eMC7-abc".
        /// </summary>
        private const string SaDeviceIdPattern= "{0}{1}-{2}";

        public static string GenerateSADeviceId(this string mcDeviceId, int mcConnectionId)
        {
            return string.Format(CultureInfo.InvariantCulture, SaDeviceIdPattern, EmcPrefix, mcConnectionId,
                mcDeviceId);
        }

        public static DeviceExternalIdentity GetDeviceExternalIdentity(this string saDeviceId)
        {
            // The connection group takes only digits, so the first hyphen after them splits the
            // id: "eMC12-3-x" yields connection 12 and device "3-x". A match running over two
            // seconds throws a timeout exception.
            var match = Regex.Match(saDeviceId, GeDeviceExternalIdentityRegex(), RegexOptions.None,
                TimeSpan.FromSeconds(2));
            DeviceExternalIdentity? result = null;
            // A digit run too large for int fails TryParse, so such ids yield null even though
            // IsSADeviceId accepts them.
            if (match.Success && match.Groups.Count == 3 &&
                int.TryParse(match.Groups[1].Value, out var mcConnectionId))
            {
                result = new DeviceExternalIdentity
                {
                    McConnectionId = mcConnectionId,
                    ExternalDeviceId = match.Groups[2].Value
                };
            }

            return result;
        }

        public static bool IsSADeviceId(this string deviceId)
        {
            var match = Regex.Match(deviceId, GeDeviceExternalIdentityRegex(), RegexOptions.None,
                TimeSpan.FromSeconds(2));
            return match.Success;
        }

        private static string GeDeviceExternalIdentityRegex()
        {
            // Anchoring both ends makes the whole string match, and the device part needs at least
            // one character.
            return "^" + string.Format(CultureInfo.InvariantCulture, SaDeviceIdPattern, EmcPrefix, @"(\d+)", @"(.+)") + "$";
        }

        /// <summary>
        /// Throws on null and copies the five device fields one to one; ToData below maps them
        /// back.
        /// </summary>
        public static DeviceModel ToModel(this DeviceData deviceData)
        {
            if (deviceData == null)
            {
                throw new ArgumentNullException(nameof(deviceData));
            }

            return new DeviceModel
            {
                DeviceName = deviceData.DeviceName,
                DeviceId = deviceData.DeviceId,
                Family = deviceData.Family,
                McConnectionId = deviceData.McConnectionId,
                McDeviceId = deviceData.McDeviceId
            };
        }

        public static DeviceData ToData(this DeviceModel deviceModel)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException(nameof(deviceModel));
            }

            return new DeviceData
            {
                DeviceId = deviceModel.DeviceId,
                Family = deviceModel.Family,
                McConnectionId = deviceModel.McConnectionId,
                McDeviceId = deviceModel.McDeviceId,
                DeviceName = deviceModel.DeviceName
            };
        }
    }
}
