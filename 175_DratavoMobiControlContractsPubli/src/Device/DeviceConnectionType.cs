namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Device's active connection type (e.g. cellular, wi-fi)
    /// </summary>
    public enum DeviceConnectionType
    {
        /// <summary>
        /// The connection type set when active connection information not supported.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// This constant has been deprecated. Using it will not cause an error, but it will no longer have any affect.
        /// </summary>
        CellularCsd = 1,

        /// <summary>
        /// Cellular Connection but not specifically CSD.
        /// </summary>
        CellularGprs = 2,

        /// <summary>
        /// Ethernet connection.
        /// </summary>
        Ethernet = 16,

        /// <summary>
        /// Wifi connection.
        /// </summary>
        Wifi = 32,

        /// <summary>
        /// Bluetooth connection.
        /// </summary>
        Bluetooth = 256,

        /// <summary>
        /// Virtual Private Network connection.
        /// </summary>
        VPN = 4096,

        /// <summary>
        /// ActiveSync connection.
        /// </summary>
        ActiveSync = 65536,

        /// <summary>
        /// Infrared connection.
        /// </summary>
        Infrared = 131072,

        /// <summary>
        /// Edge connection.
        /// </summary>
        Edge = 2097152,

        /// <summary>
        /// Property value of this property is connection type cellular 2G.
        /// </summary>
        Cellular2GMask = 3145731,

        /// <summary>
        /// Property value of this property is connection type cellular 3G.
        /// </summary>
        Cellular3G = 4194304,

        /// <summary>
        /// Umts connection.
        /// </summary>
        Umts = 8388608,

        /// <summary>
        /// Hsdpa connection.
        /// </summary>
        Hsdpa = 16777216,

        /// <summary>
        /// Hspap connection.
        /// </summary>
        Hspap = 33554432,

        /// <summary>
        /// Ehrpd connection.
        /// </summary>
        Ehrpd = 67108864,

        /// <summary>
        /// Property value of this property is connection type cellular 3G.
        /// </summary>
        Cellular3GMask = 130023424,

        /// <summary>
        /// Lte connection.
        /// </summary>
        Lte = 134217728,

        /// <summary>
        /// Property value of this property is connection type cellular 4G.
        /// </summary>
        Cellular4GMask = 134217728,

        /// <summary>
        /// Cellular roaming connection.
        /// </summary>
        CellularRoaming = 1073741824,
    }
}
