/*
 * Base for message processors: each subclass names the message type it handles and implements
 * Process, sharing a logger.
 */
using LiveView.Xds.Models;
using log4net;

namespace LiveView.Xds
{
    internal abstract class LiveViewMessageProcessorBase : ILiveViewMessageProcessor
    {
        public abstract string MessageType { get; }

        protected ILog Logger = LogManager.GetLogger(typeof(LiveViewService));


        public abstract Task Process(LiveViewMessage message);
    }
}
