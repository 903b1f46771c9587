namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// Identifiers for device kinds that Insight considers OS indicative
    /// </summary>
    public static class DeviceKindIds
    {
        /// <summary>
        /// Device Kind for macOS devices
        /// </summary>
        public const string MacOS = "Mac";

        /// <summary>
        /// Device Kind for iOS devices
        /// </summary>
        public const string iOS = "Ios";

        /// <summary>
        /// Device Kind for Android devices
        /// </summary>
        public const string AndroidElm = "AndroidElm";

        /// <summary>
        /// Device Kind for Linux devices
        /// </summary>
        public const string Linux = "Linux";

        /// <summary>
        /// Device Kind for Tizen devices
        /// </summary>
        public const string Tizen = "Tizen";
    }
}
