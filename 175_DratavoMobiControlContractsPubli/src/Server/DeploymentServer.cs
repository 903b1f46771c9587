namespace Dratavo.MobiControl.Contracts.PublicApi.Server
{
    /// <summary>
    /// Information about a MobiControl Console Deployment Server.
    /// </summary>
    public class DeploymentServer : Server
    {
        /// <summary>
        /// Gets or sets whether a management console can currently connect to this management server service.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Gets or sets the primary server management interface address.
        /// </summary>
        public string PrimaryManagementAddress { get; set; }

        /// <summary>
        /// Gets or sets the secondary server management interface address.
        /// </summary>
        public string SecondaryManagementAddress { get; set; }

        /// <summary>
        /// Gets or sets the primary device agent interface address.
        /// </summary>
        public string PrimaryAgentAddress { get; set; }

        /// <summary>
        /// Gets or sets the secondary device agent interface address.
        /// </summary>
        public string SecondaryAgentAddress { get; set; }

        /// <summary>
        /// Gets or sets the server pulse timeout.
        /// </summary>
        public int PulseTimeout { get; set; }

        /// <summary>
        /// Gets or sets the rule engine scan interval.
        /// </summary>
        public int RuleReload { get; set; }

        /// <summary>
        /// Gets or sets the scheduler agent scan interval.
        /// </summary>
        public int ScheduleInterval { get; set; }

        /// <summary>
        /// Gets or sets the minimum threads.
        /// </summary>
        public int MinThreads { get; set; }

        /// <summary>
        /// Gets or sets the maximum threads.
        /// </summary>
        public int MaxThreads { get; set; }

        /// <summary>
        /// Gets or sets the maximum burst threads.
        /// </summary>
        public int MaxBurstThreads { get; set; }

        /// <summary>
        /// Gets or sets the pulse wait interval.
        /// </summary>
        public int PulseWaitInterval { get; set; }

        /// <summary>
        /// Gets or sets the number of devices that are currently connected to the server.
        /// </summary>
        public int? ConnectedDeviceCount { get; set; }

        /// <summary>
        /// Gets or sets the number of management consoles that are currently connected to the server.
        /// </summary>
        public int? ConnectedManagerCount { get; set; }

        /// <summary>
        /// Gets or sets the notification message queue length.
        /// </summary>
        public int? MsgQueueLength { get; set; }

        /// <summary>
        /// Gets or sets the number of worker threads that are currently active on the server.
        /// </summary>
        public int? CurrentThreadCount { get; set; }

        /// <summary>
        /// Gets or sets the device management address. 
        /// </summary>
        public string DeviceManagementAddress { get; set; }
    }
}
