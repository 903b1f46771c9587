/*
 * Remote control connection channels, numbered from None = -1 through TcpServer = 10.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.RemoteControl
{
    public enum ConnectionType
    {
        None = -1,
        ActiveSync = 0,
        Tcp = 1,
        SerialCom1 = 2,
        SerialCom2 = 3,
        SerialCom3 = 4,
        SerialCom4 = 5,
        SerialCom5 = 6,
        SerialCom6 = 7,
        SerialCom7 = 8,
        SerialCom8 = 9,
        TcpServer = 10,
        /// <summary>
        /// Last evaluates to 11 (SerialCom8 is 9, plus 2), one past TcpServer.
        /// </summary>
        Last = SerialCom8 + 2
    }
}
