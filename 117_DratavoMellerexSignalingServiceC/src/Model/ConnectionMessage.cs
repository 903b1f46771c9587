/*
 * Pairs a signaling connection with a unified message on it. The parameterless constructor leaves
 * Connection null until a caller assigns it.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class ConnectionMessage
{
    public ConnectionMessage()
    {}
    
    public ConnectionMessage(ISignalingConnection connection, IUnifiedMessage message)
    {
        Connection = connection;
        Message = message;
    }

    public ISignalingConnection Connection { get; set; } = null!;
    public IUnifiedMessage? Message { get; set; }
}
