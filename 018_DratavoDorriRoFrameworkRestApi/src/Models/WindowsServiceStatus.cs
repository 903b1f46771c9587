namespace Dratavo.DorriRo.Framework.RestApi.Models
{
    using System.ServiceProcess;

    /// <summary>
    /// Defines an enumeration of possible <see cref="ServiceController"/> statuses.
    /// </summary>
    public enum WindowsServiceStatus
    {
        /// <summary>
        /// The service is not installed.
        /// </summary>
        NotInstalled,

        /// <summary>
        /// The service is in the process of stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// The service is stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// The service is in the process of starting.
        /// </summary>
        Starting,

        /// <summary>
        /// The service is running.
        /// </summary>
        Running,

        /// <summary>
        /// The service is in the process of pausing.
        /// </summary>
        Pausing,

        /// <summary>
        /// The service is paused.
        /// </summary>
        Paused,
    }
}
