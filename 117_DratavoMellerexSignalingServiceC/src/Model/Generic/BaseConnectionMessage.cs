/*
 * A connection message that also carries a typed request body, alongside the untyped unified
 * message passed to the base class.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Model.Generic;

public class BaseConnectionMessage<T>(ISignalingConnection connection, IUnifiedMessage message, T body)
    : ConnectionMessage(connection, message) where T : RequestBody
{
    public T Body { get; } = body;
}
