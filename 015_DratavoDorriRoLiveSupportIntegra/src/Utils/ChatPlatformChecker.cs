/*
 * Decides whether a device can use chat. GetApplicationChecker picks a per-family singleton
 * subclass, IsDeviceAllowed gates on the device OS version, and HasRequiredApplications scans the
 * installed apps for the agent and a chat agent. Subclasses decide how an app's id is read and
 * what the minimum version is. Both id lists are fixed at construction and matched
 * case-insensitively.
 */
using System.Collections.Generic;
namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils
{
    using System.Linq;
    using Dratavo.DorriRo.Framework.Core.Comparers;
    using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
    using Dratavo.DorriRo.Service.Contracts.Device;

    internal abstract class ChatPlatformChecker
    {
        private string xdsSightAppId;
        /// <summary>
        /// Any one of these ids satisfies the chat-agent requirement.
        /// </summary>
        private string[] chatAgentAppIds;

        protected ChatPlatformChecker(string dorriroAgentAppId, params string[] chatAgentAppIds)
        {
            this.xdsSightAppId = dorriroAgentAppId;
            this.chatAgentAppIds = chatAgentAppIds;
        }

        internal (bool dorriroExists, bool chatAgentExists) HasRequiredApplications(IEnumerable<McDeviceInstalledApplicationInfoContract> programs)
        {
            var dorriroFound = false;
            var chatAgentFound = false;

            // Only apps with Installed status count. A null sequence throws from ToList before any
            // scanning.
            foreach (var app in programs.ToList().Where(program => program.Status == McDeviceInstalledApplicationStatus.Installed).ToList())
            {
                dorriroFound = dorriroFound || IsUserApplication(app, this.xdsSightAppId);
                chatAgentFound = chatAgentFound || IsUserApplication(app, this.chatAgentAppIds);

                // Stops scanning once both are seen. For example, with the agent at index 0 and a
                // chat agent at index 3, it returns after the fourth item.
                if (dorriroFound && chatAgentFound)
                {
                    return (true, true);
                }
            }

            return (dorriroFound, chatAgentFound);
        }

        internal bool IsDeviceAllowed(DeviceModel device)
        {
            var minRequiredAgentVersion = this.GetMinAllowedVersion();
            // A null or empty minimum rejects the device. Otherwise the device passes unless its
            // OS version compares as less than the minimum.
            return !string.IsNullOrEmpty(minRequiredAgentVersion) && VersionHelper.CompareVersion(device.OSVersion, minRequiredAgentVersion) != VersionComparerResult.VersionIsLess;
        }

        private bool IsUserApplication(McDeviceInstalledApplicationInfoContract app, params string[] ids)
        {
            var name = this.GetApplicationId(app);
            return ids.Any(id => string.Equals(id, name, System.StringComparison.OrdinalIgnoreCase));
        }

        internal static ChatPlatformChecker GetApplicationChecker(DeviceModel device)
        {
            // Families other than the Android and Windows ones map to null, so callers must check
            // the result before using it.
            return device.Family switch
            {
                PlatformUtility.AndroidFamily or PlatformUtility.AndroidPlusFamily => AndroidChatPlatformChecker.Instance,
                PlatformUtility.WindowsDesktopFamily or PlatformUtility.WindowsModernDesktopFamily or PlatformUtility.WindowsPhoneFamily => WindowsChatPlatformChecker.Instance,
                _ => null
            };
        }

        protected abstract string GetMinAllowedVersion();
        protected abstract string GetApplicationId(McDeviceInstalledApplicationInfoContract program);
    }
}
