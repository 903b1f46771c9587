/*
 * Acts as an in-process publish/subscribe hub for connection messages, built on a single Rx
 * Subject. Emit pushes a message only if some caller has already registered interest in its body
 * type or its message name, and returns whether it was pushed. The two On methods record that
 * interest and return filtered, typed views of the shared stream. Registrations are never removed.
 */
using Dratavo.Mellerex.Share.Collections;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Implementation.Model.Extensions;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers
{
    public class InternalMessagesService : IInternalMessagesService
    {
        private readonly BlockingHashSet<Type> _subscribersByType = [];
        private readonly BlockingHashSet<string> _subscribersByName = [];
        private readonly Subject<ConnectionMessage> _requestsAvailable = new();

        public bool Emit(ConnectionMessage request, Type type)
        {
            // A match on either the type or the message name is enough to publish.
            if (_subscribersByType.Contains(type) ||
                _subscribersByName.Contains(request.Message.MessageName))
            {
                _requestsAvailable.OnNext(request);
                return true;
            }

            return false;
        }

        public bool Emit<T>(ConnectionMessage<T> message) where T : RequestBody
        {
            // The typed overload converts the message to its untyped form and uses T as the type
            // key.
            var internalObj = message.ToEntity();
            return Emit(internalObj, typeof(T));
        }

        public IObservable<ConnectionMessage<T>> On<T>() where T : RequestBody
        {
            // Interest is recorded as soon as On is called, even before anyone subscribes. A plain
            // Subject does not replay, so earlier messages are lost to later subscribers.
            _subscribersByType.Add(typeof(T));

            return _requestsAvailable
                .Where(msg => msg.Message is UnifiedMessage<T>)
                .Select(conn => conn.ToGeneric<T>());
        }
        
        public IObservable<ConnectionMessage<ContentLessMessage>> On(string payloadName)
        {
            _subscribersByName.Add(payloadName);

            // A message that passes Emit by name but carries a body other than ContentLessMessage
            // is filtered out here.
            return _requestsAvailable
                .Where(msg => msg.Message.MessageName == payloadName && msg.Message is UnifiedMessage<ContentLessMessage>)
                .Select(conn => conn.ToGeneric<ContentLessMessage>());
        }
    }
}
