/*
 * Typed pairing of a connection with a UnifiedMessage<T>. It does not derive from the non-generic
 * ConnectionMessage, so the two are not interchangeable.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Model.Generic;

public class ConnectionMessage<T>(ISignalingConnection connection, UnifiedMessage<T> message)
    where T : RequestBody
{
    public ISignalingConnection Connection { get; set; } = connection;
    public UnifiedMessage<T> Message { get; set; } = message;
}
