/*
 * Routes incoming messages to a subclass-specific handler, which then fans its results out to a
 * fixed set of topic handlers. HandleMessage unwraps the typed content when the message carries
 * type T and passes it to the abstract Handle. The subclass builds outgoing messages and calls
 * TryDeliverMessage, which offers each one to every topic handler captured at construction.
 */
using System.Globalization;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers
{
    /// <summary>
    /// Base class for message handlers which supports delivery a messages to the corresponding topic handlers
    /// </summary>
    /// <typeparam name="T">Type of expected message</typeparam>
    public abstract class BaseMessageHandler<T> : IMessageHandler<T>
        where T : new()
    {
        #region Private Constants

        /// <summary>
        /// Format for the error logged when a topic handler throws; {0} is the handler type and {1}
        /// the message type.
        /// </summary>
        private const string TopicHandlerFailedToProcessMessage = "Topic Handler {0} failed to process message {1}";

        #endregion Private Constants


        #region Public Properties

        /// <inheritdoc cref="IMessageHandler.ExpectedMessageType" />
        public Type ExpectedMessageType => typeof(T);

        /// <inheritdoc cref="IMessageHandler.ExpectedMessageName" />
        public abstract string ExpectedMessageName { get; }

        #endregion Public Properties


        #region Private Properties

        private ITopicHandler[] TopicHandlers { get; }

        #endregion Private Properties

        #region IMessageHandler interface implementation

        /// <inheritdoc cref="IMessageHandler.HandleMessage(IMessage)" />
        public ResponseStatus HandleMessage(IMessage message)
        {
            var result = ResponseStatus.NotHandled;

            // A null message, or one carrying a different content type, fails this test, so the
            // result stays NotHandled and Handle is not called.
            if (message is IMessage<T> concreteMessage)
            {
                result = Handle(concreteMessage.TypedContent);
            }

            return result;
        }

        /// <inheritdoc cref="IMessageHandler.HandleMessage" />
        public ResponseStatus HandleMessage(IMessage<T> message)
        {
            // The cast gives the argument the static type IMessage, so overload resolution picks
            // the other overload instead of this one.
            return HandleMessage(message as IMessage);
        }

        #endregion IMessageHandler interface implementation

        #region Constructor

        protected BaseMessageHandler(IEnumerable<ITopicHandler> topicHandlers)
        {
            // Copied once into an array so every delivery iterates the same handlers; a null
            // sequence makes ToArray throw.
            TopicHandlers = topicHandlers.ToArray();
        }

        #endregion Constructor


        #region Helper methods

        /// <summary>
        /// Receives only the content of messages that carry type T.
        /// </summary>
        protected abstract ResponseStatus Handle(T message);

        protected bool TryDeliverMessage<TMessage>(TMessage message)
        {
            Log.TraceBegin();
            var result = false;

            if (message != null)
            {
                // Every handler is invoked even after one accepts the message, because Aggregate
                // walks the whole sequence with the non-short-circuit |. The result is true if any
                // handler returned true, so false, true, false gives true.
                result = TopicHandlers.Select(handler =>
                            {
                                var delivered = false;

                                try
                                {
                                    delivered = handler.HandleMessage(message);
                                }
                                catch (Exception e)
                                {
                                    // A throwing handler is logged and counted as not delivered,
                                    // so one failure doesn't stop delivery to the rest.
                                    var msg = string.Format(CultureInfo.InvariantCulture,
                                                TopicHandlerFailedToProcessMessage, handler.GetType().ToString(), message.GetType().ToString());
                                    Log.Error(msg, e);
                                }

                                return delivered;
                            })
                            .Aggregate(false, (intermediate, single) => intermediate | single);
            }

            Log.TraceEnd();
            return result;
        }

        #endregion Helper methods

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BaseMessageHandler<>));
    }
}
