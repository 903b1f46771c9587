/*
 * Supplies the Android settings for the shared installed-app check. Apps are matched by their
 * ApplicationId against the two package ids, and a fixed minimum is set for IsDeviceAllowed.
 */
namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils
{
    using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
    using Dratavo.DorriRo.Service.Contracts.Device;
    
    /// <summary>
    /// Android checker; the device needs the dorriro agent app and the sabhalib chat agent app,
    /// matched case-insensitively.
    /// </summary>
    internal sealed class AndroidChatPlatformChecker : ChatPlatformChecker
    {
        private const string DorriroAgentAppId = "net.dratavo.dorriro";
        private const string ChatAgentAppId = "net.dratavo.sabhalib";
        /// <summary>
        /// IsDeviceAllowed compares this value with the device's OSVersion, not with an app
        /// version. Because it is non-empty, the empty-minimum rejection never applies on Android.
        /// </summary>
        private const string MinAllowedLibraryVersion = "7.0.0";
        private static AndroidChatPlatformChecker instance;
    
        public AndroidChatPlatformChecker()
            : base(DorriroAgentAppId, ChatAgentAppId)
        {
        }
    
        protected override string GetApplicationId(McDeviceInstalledApplicationInfoContract program)
        {
            // A null entry gives a null id, which matches neither of the two non-null ids.
            return program?.ApplicationId;
        }
    
        protected override string GetMinAllowedVersion()
        {
            return MinAllowedLibraryVersion;
        }

        /// <summary>
        /// Created on first access and reused afterwards. GetApplicationChecker returns this one
        /// instance for both Android families.
        /// </summary>
        public static AndroidChatPlatformChecker Instance => instance ?? (instance = new AndroidChatPlatformChecker());
    }
}
