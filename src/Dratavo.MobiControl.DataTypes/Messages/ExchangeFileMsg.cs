using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// A file exchange with a device.
    /// </summary>
    public class ExchangeFileMsg : Message
    {
        public ExchangeFileMsg()
            : base((int)MessageType.ExchangeFile)
        {
        }
    }
}
