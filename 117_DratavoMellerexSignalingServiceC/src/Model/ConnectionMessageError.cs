/*
 * A connection message that also carries an error code, and its message may be null, as the
 * two-argument constructor makes it. ErrorCode is readonly, so it is set only at construction and
 * keeps the enum default under the parameterless constructor.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class ConnectionMessageError : ConnectionMessage
{
    public readonly ConnectionMessageErrorCodeEnum ErrorCode;
    
    public ConnectionMessageError()
    {}
    
    public ConnectionMessageError(ISignalingConnection connection, ConnectionMessageErrorCodeEnum errorCode)
        : this(connection, null, errorCode)
    {}

    public ConnectionMessageError(ISignalingConnection connection, IUnifiedMessage? message, ConnectionMessageErrorCodeEnum errorCode)
        : base(connection, message!)
    {
        ErrorCode = errorCode;
    }
}
