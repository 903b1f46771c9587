namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Capsule status enum.
    /// </summary>
    public enum McServerStatus
    {
        /// <summary>
        /// Capsule status is unkonwn
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Capsule is stopped
        /// </summary>
        Stopped = 0,

        /// <summary>
        /// Capsule is started
        /// </summary>
        Started = 1,

        /// <summary>
        /// Capsule is Disabled.
        /// </summary>
        Disabled = 2,

        /// <summary>
        /// Capsule is unlicensed.
        /// </summary>
        Unlicensed = 3,

        /// <summary>
        /// Capsule got deleted from DB.
        /// </summary>
        Deleted = 4,

        /// <summary>
        /// Capsule is started in MC tower but not registered to core.
        /// </summary>
        StartedButNotRegistered = 5,

        /// <summary>
        /// Capsule is not up on the heartbeat
        /// </summary>
        Offline = 100
    }
}
