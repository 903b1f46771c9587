namespace Dratavo.DorriRo.Framework.RestApi.Extensions
{
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// Extensions of <see cref="HttpContext"/>.
    /// </summary>
    public static class HttpContextExtensions
    {
        /// <summary>
        /// The header a page sends the device it was opened for in.
        /// </summary>
        public const string XDeviceIdHeaderName = "X-Device-Id";

        /// <summary>
        /// The query parameter a page is opened with for a device.
        /// </summary>
        public const string XDeviceIdQueryName = "xdmt";

        /// <summary>
        /// Gets the device the request was made for: the X-Device-Id header, else the xdmt query value.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <returns>The device identifier, or null when the request names none.</returns>
        public static string GetXDeviceIdHeaderOrQueryValue(this HttpContext context)
        {
            if (context?.Request == null)
            {
                return null;
            }

            string deviceId = context.Request.Headers[XDeviceIdHeaderName];
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = context.Request.Query[XDeviceIdQueryName];
            }

            return string.IsNullOrEmpty(deviceId) ? null : deviceId;
        }
    }
}
