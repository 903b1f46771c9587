/*
 * Routes multiplexed messages to handlers registered per destination name. The static constructor
 * registers HandleMux with the global processor factory, and Subscribe and Unsubscribe maintain
 * the destination table. HandleMux either unpacks the inner messages through a chain of processors
 * or passes the whole mux message to the subscriber.
 */
using System;
using System.Collections.Generic;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Processors
{
    public static class MuxMsgProcessor
    {
        /// <summary>
        /// Keys ignore case, so subscribing "A" and then "a" replaces the first entry.
        /// </summary>
        private static readonly Dictionary<string, (Action<MuxMsg> subscriber, MessageProcessorFactory processor)> subscribers = new Dictionary<string, (Action<MuxMsg> subscriber, MessageProcessorFactory processor)>(StringComparer.OrdinalIgnoreCase);

        static MuxMsgProcessor()
        {
            MessageProcessorFactory.GlobalInstance.Register<MuxMsg>(HandleMux, false);
        }

        public static void Subscribe(string destination, Action<MuxMsg> subscriber, MessageProcessorFactory processors = null)
        {
            // A null subscriber throws before anything is stored, while a null factory is allowed
            // and sends every message to the subscriber.
            subscribers[destination] = (subscriber ?? throw new ArgumentNullException(nameof(subscriber)), processors);
        }

        public static void Unsubscribe(string destination)
        {
            subscribers.Remove(destination);
        }

        private static bool HandleMux(MuxMsg msg)
        {
            if (!subscribers.TryGetValue(msg.Destination, out var subs))
            {
                return false;
            }

            if (msg.IsMessagePayload && subs.processor != null)
            {
                // Rewinds the payload so GetNextMessage starts at the first inner message.
                msg.Payload.Position = 0;

                while(true)
                {
                    var message = msg.GetNextMessage();
                    if(message == null)
                    {
                        break;
                    }
                    // Each inner message tries the subscriber's factory, then the global one, and
                    // calls its own Process only if both decline.
                    if (!subs.processor.ProcessMessage(message))
                    {
                        if (!MessageProcessorFactory.GlobalInstance.ProcessMessage(message))
                        {
                            message.Process();
                        }
                    }
                }
            }
            else
            {
                subs.subscriber(msg);
            }
            return true;
        }
    }
}
