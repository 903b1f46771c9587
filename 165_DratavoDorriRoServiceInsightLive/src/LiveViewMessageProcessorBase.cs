/*
 * Base for message processors: subclasses supply the MessageType key the handler indexes them by
 * and the Process logic. They may replace Logger, which starts as the shared service logger.
 */
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using log4net;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Message processor base class
    /// </summary>
    internal abstract class LiveViewMessageProcessorBase : ILiveViewMessageProcessor
    {
        private static readonly ILog DefaultLogger = LogManager.GetLogger(typeof(ILiveViewService).Namespace + ".LiveViewService");

        protected ILog Logger = DefaultLogger;

        public abstract string MessageType { get; }

        public abstract Task Process(LiveViewMessage message);
    }
}
