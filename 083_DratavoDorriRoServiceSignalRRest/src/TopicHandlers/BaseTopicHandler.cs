/*
 * Shared base for topic handlers. It holds the client credentials provider and reaches the SignalR
 * hub context through a Lazy, so the context is fetched on first use rather than when the handler
 * is built. Subclasses implement HandleMessage and return whether they acted on the message, while
 * subscribing and unsubscribing default to false.
 */
using System;
using System.Threading.Tasks;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Microsoft.AspNetCore.SignalR;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers
{
    public abstract class BaseTopicHandler : ITopicHandler
    {
        private readonly Lazy<IHubContext<LiveDataHub>> lazyHubContext;
        private readonly Func<IHubContext<LiveDataHub>> contextFunc;

        protected virtual IHubContext<LiveDataHub> Context => contextFunc();

        protected IClientCredentialsProvider ClientCredentialsProvider { get; }

        protected BaseTopicHandler(IClientCredentialsProvider clientCredentialsProvider)
        {
            ClientCredentialsProvider = clientCredentialsProvider ?? throw new ArgumentNullException(nameof(clientCredentialsProvider));
            // Every Context access goes through this delegate and reads lazyHubContext.Value, and
            // the Lazy creates that value only once.
            contextFunc = () => lazyHubContext.Value;
        }

        protected BaseTopicHandler(IClientCredentialsProvider clientCredentialsProvider, Lazy<IHubContext<LiveDataHub>> hubContext)
            : this(clientCredentialsProvider)
        {
            lazyHubContext = hubContext ?? throw new ArgumentNullException(nameof(hubContext));
        }

        public abstract bool HandleMessage<T>(T message);

        public virtual Task<bool> SubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            // Returns false unless a subclass overrides it, and neither subclass shown here does.
            return Task.FromResult(false);
        }

        public virtual Task<bool> UnsubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            return Task.FromResult(false);
        }
    }
}
