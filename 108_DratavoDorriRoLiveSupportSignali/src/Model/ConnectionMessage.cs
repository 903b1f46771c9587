/*
 * Pairs a signaling connection with a unified message, and extends that pair with an error code
 * for failed messages.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

public class ConnectionMessage
{
    public ConnectionMessage()
    {
        
    }
    
    public ConnectionMessage(ISignalingConnection connection, IUnifiedMessage message)
    {
        Connection = connection;
        Message = message;
    }

    public ISignalingConnection? Connection { get; set; }
    public IUnifiedMessage? Message { get; set; }
}


public class ConnectionMessageError : ConnectionMessage
{
    /// <summary>
    /// Readonly, so only a constructor can set it; the parameterless constructor leaves it at the
    /// enum's default value.
    /// </summary>
    public readonly ConnectionMessageErrorCodeEnum ErrorCode;

    public ConnectionMessageError()
    {
        
    }
    
    /// <summary>
    /// Chains to the three-argument constructor with a null message, so Message stays null.
    /// </summary>
    public ConnectionMessageError(ISignalingConnection connection, ConnectionMessageErrorCodeEnum errorCode) : this(
        connection, null, errorCode)
    {
    }

    public ConnectionMessageError(ISignalingConnection connection, IUnifiedMessage? message,
        ConnectionMessageErrorCodeEnum errorCode) : base(connection, message)
    {
        ErrorCode = errorCode;
    }
};
