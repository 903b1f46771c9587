/*
 * Groups the injected message handlers by the message name they expect. Once a messenger is passed
 * to Subscribe, it subscribes one callback per name. Each incoming message runs every handler for
 * its name. A handler that throws is logged and skipped. The combined status is the numerically
 * highest status any handler returned, starting from Ignore. Topic subscribe and unsubscribe
 * requests are fanned out to all topic handlers concurrently, and the call blocks until every one
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Handlers
{
    internal sealed class DefaultSubscriptionsHandler : ISubscriptionsHandler
    {
        /// <summary>
        /// Message name to its handlers, in the order they were supplied; built once in the
        /// constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, List<IMessageHandler>> MessageHandlersMap { get; }
        private IEnumerable<ITopicHandler> TopicHandlers { get; }
        private IMessenger Messenger { get; set; }

        public DefaultSubscriptionsHandler(IEnumerable<IMessageHandler> messageHandlers, IEnumerable<ITopicHandler> topicHandlers)
        {
            if (messageHandlers == null)
            {
                throw new ArgumentNullException(nameof(messageHandlers));
            }

            this.TopicHandlers = topicHandlers ?? throw new ArgumentNullException(nameof(topicHandlers));
            this.MessageHandlersMap = createHandlersMap(messageHandlers);
        }

        public void Subscribe(IMessenger messenger)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            foreach (var messageName in MessageHandlersMap.Keys)
            {
                // The message type registered for a name is taken from the first handler that
                // expects that name.
                var messageType = MessageHandlersMap[messageName].First().ExpectedMessageType;
                // Each lambda captures its own messageName, because the foreach variable is new on
                // every iteration.
                Func<IMessage, ResponseStatus> handler = (message) => handleMessage(messageName, message);
                messenger.Subscribe(messageName, messageType, handler);
            }
        }

        public void SubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            log.TraceBegin();
            // ToArray starts every handler's task before waiting. With no topic handlers, the
            // array is empty and the call returns at once. If tasks fail, WaitAll throws an
            // AggregateException once all tasks have ended.
            var tasks = TopicHandlers.Select(handler => handler.SubscribeTopic(connectionId, topicDescriptor)).ToArray();
            Task.WaitAll(tasks);
            log.TraceEnd();
        }

        public void UnsubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            log.TraceBegin();
            var tasks = TopicHandlers.Select(handler => handler.UnsubscribeTopic(connectionId, topicDescriptor)).ToArray();
            Task.WaitAll(tasks);
            log.TraceEnd();
        }

        private ResponseStatus handleMessage(string messageName, IMessage message)
        {
            // A name with no handlers leaves the result at Ignore.
            var result = ResponseStatus.Ignore;
            if (MessageHandlersMap.ContainsKey(messageName))
            {
                foreach (var messageHandler in MessageHandlersMap[messageName])
                {
                    // The loop does not stop early, so every handler for the name runs whatever
                    // status earlier handlers returned.
                    result = handleMessageSafely(messageName, result, () => messageHandler.HandleMessage(message));
                }
            }

            return result;
        }

        private static Dictionary<string, List<IMessageHandler>> createHandlersMap(
            IEnumerable<IMessageHandler> messageHandlers)
        {
            var handlersMap = new Dictionary<string, List<IMessageHandler>>();
            var pairedHandlers = messageHandlers.Select(x => new KeyValuePair<string, IMessageHandler>(x.ExpectedMessageName, x));
            foreach (var grouping in pairedHandlers.GroupBy(pair => pair.Key))
            {
                handlersMap[grouping.Key] = grouping.Select(x => x.Value).ToList();
            }

            return handlersMap;
        }

        private static ResponseStatus handleMessageSafely(string messageName, ResponseStatus result,
                                                          Func<ResponseStatus> messageHandle)
        {
            try
            {
                var messageResult = messageHandle();
                // Keeps the numerically larger status, so a handler returning a lower-valued
                // status cannot lower the result reached so far.
                result = (ResponseStatus)Math.Max((int)result, (int)messageResult);
            }
            catch (Exception exception)
            {
                // The exception is logged and the previous result is returned, so one failing
                // handler neither changes the status nor stops the handlers after it.
                log.Error(string.Format(CultureInfo.InvariantCulture, "Failed to run handler for \"{0}\" message", messageName), exception);
            }

            return result;
        }

        #region privates

        private static readonly ILog log = LogManager.GetLogger(typeof(DefaultSubscriptionsHandler));

        #endregion
    }
}
