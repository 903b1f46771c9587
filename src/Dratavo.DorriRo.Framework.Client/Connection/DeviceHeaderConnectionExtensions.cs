using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Names the device an assumed-role request is made for.
    /// </summary>
    public static class DeviceHeaderConnectionExtensions
    {
        /// <summary>The header the services read the device context from.</summary>
        public const string XDeviceIdHeaderName = "X-Device-Id";

        /// <summary>
        /// Sends the device id in the X-Device-Id header of every later request of the connection.
        /// </summary>
        public static void ApplyDeviceHeader(this IRestApiConnection connection, string deviceId)
        {
            connection.DefaultHeadersDictionary[XDeviceIdHeaderName] = new[] { deviceId };
        }
    }
}
