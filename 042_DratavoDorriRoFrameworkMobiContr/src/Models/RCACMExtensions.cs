/*
 * Converts remote-control permission flags into the set of allowed remote-control messages by
 * starting from all bits set and clearing the message tied to each missing permission.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public static class RCACMExtensions
    {
        /// <summary>
        /// True only when every bit of param is set: holding A|B, asking A is true and A|C false;
        /// None always passes, since x &amp; 0 is 0.
        /// </summary>
        public static bool HasPermission(this RCACMessages permissions, RCACMessages param)
        {
            return (permissions & param) == param;
        }

        public static RCACMessages MappingFromRcPermissions(RCPermissions rcPermissions)
        {
            // Collects the messages to forbid; each check below is independent, so lacking
            // RemoteControl clears only AC_RC_REMCTL and leaves the file, registry and other tool
            // messages alone.
            var notAllowedAcmessages = RCACMessages.None;

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControl))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_REMCTL;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlViewFiles))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_FILE_EXPLORER;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlUpdateFiles))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_FILE_EDITOR;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlViewRegistry))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_REGIS_EDITOR;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlUpdateRegistry))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_REGIS_EDITOR_CHANGES;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlViewTasks))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_PROC_MANAGER;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlManageTasks))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_PROC_MANAGER_TERM_PROC;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlViewSystemInfo))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_DEVICE_INFO;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlCommands))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_CMD_TOOLS;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlInput))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_INPUT_VKEYS;
            }

            if (!rcPermissions.HasPermission(RCPermissions.RemoteControlWithoutNotification))
            {
                notAllowedAcmessages |= RCACMessages.AC_RC_REMOTE_NO_USER_CONSENT;
            }

            // XOR with the all-ones value is a bitwise complement: the collected flags are cleared
            // and every other bit, including any bit no named flag uses, stays set. If only
            // RemoteControlInput is missing, the result is all ones minus AC_RC_INPUT_VKEYS.
            return unchecked((RCACMessages)uint.MaxValue) ^ notAllowedAcmessages;
        }
    }
}
