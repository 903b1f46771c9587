/*
 * Converts connection messages between the form typed by request body and the untyped form,
 * keeping the same connection and message objects.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using System;

namespace Dratavo.Mellerex.SignalingService.Implementation.Model.Extensions;

public static class ConnectionMessageExtensions
{
    /// <summary>
    /// Converts incoming message to a non-generic Connection Message.
    /// </summary>
    public static ConnectionMessage ToEntity<T>(this ConnectionMessage<T> connectionMessage) where T : RequestBody
    {
        // Only the static type changes; the message reference is passed through unchanged.
        return new ConnectionMessage(connectionMessage.Connection, connectionMessage.Message);
    }

    public static ConnectionMessage<T> ToGeneric<T>(this ConnectionMessage connectionMessage) where T : RequestBody
    {
        // The pattern test fails unless the message is a UnifiedMessage<T>; a mismatch throws
        // instead of returning null.
        if (connectionMessage.Message is not UnifiedMessage<T> message)
        {
            throw new InvalidOperationException("Attempted to cast wrong message type");
        }

        return new ConnectionMessage<T>(connectionMessage.Connection, message);
    }
}
