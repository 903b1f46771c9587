/*
 * Handles "McConnection.Credentials.Expiring" messages. When the payload is present, it passes the
 * payload to the base class delivery. A successful delivery returns ProcessedAndStopHandling; a
 * missing payload or a failed delivery returns Ignore. A null message throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers
{
    internal class McTokenExpirationMessageHandler
        : BaseMessageHandler<OperationMessageContent<McConnectionCredentialsExpiring>>
    {
        public override string ExpectedMessageName { get; } = message;

        public McTokenExpirationMessageHandler(IEnumerable<ITopicHandler> topicHandlers)
            : base(topicHandlers)
        {
        }

        protected override ResponseStatus Handle(OperationMessageContent<McConnectionCredentialsExpiring> message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var status = ResponseStatus.Ignore;

            // A null NewValue makes this check fail, so such messages are ignored without any
            // delivery attempt.
            if (message.NewValue?.UserPublicId != null)
            {
                status = TryDeliverMessage(message.NewValue)
                             ? ResponseStatus.ProcessedAndStopHandling
                             : ResponseStatus.Ignore;
            }

            return status;
        }

        #region private members

        private const string message = "McConnection.Credentials.Expiring";

        #endregion
    }
}
