/*
 * Converts a connection message between its untyped form and a form typed by request body.
 * ToEntity rebuilds the untyped message from the same connection and message. ToGeneric accepts
 * only a UnifiedMessage of the requested body type and throws InvalidOperationException otherwise,
 * so a null message or a different body type fails instead of yielding a partial result.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Model.Extensions
{
    public static class ConnectionMessageExtensions
    {
        public static ConnectionMessage ToEntity<T>(
            this ConnectionMessage<T> connectionMessage)
            where T : RequestBody
        {
            return new ConnectionMessage(connectionMessage.Connection, connectionMessage.Message);
        }

        public static ConnectionMessage<T> ToGeneric<T>(
            this ConnectionMessage connectionMessage)
            where T : RequestBody
        {
            if (!(connectionMessage.Message is Share.Model.UniversalMessages.InternalMessages.UnifiedMessage<T> message))
            {
                throw new InvalidOperationException("Attempted to cast wrong message type");
            }

            return new ConnectionMessage<T>(connectionMessage.Connection, message);
        }
    }
}
