/*
 * Handles "Ticket.Updated" messages by reducing the ticket to a topic update. The update carries
 * the ticket and group ids, the operation date and the id of the user who made the change. It is
 * then handed to the base class delivery. A successful delivery reports Processed rather than
 * ProcessedAndStopHandling; a message without a ticket or a failed delivery reports Ignore. A null
 * message throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers
{
    public class TicketUpdateMessageHandler : BaseMessageHandler<OperationMessageContent<TicketModel>>
    {
        public override string ExpectedMessageName
        {
            get { return "Ticket.Updated"; }
        }

        public TicketUpdateMessageHandler(IEnumerable<ITopicHandler> topicHandlers) : base(topicHandlers)
        {
        }

        protected override ResponseStatus Handle(OperationMessageContent<TicketModel> message)
        {
            log.TraceBegin();

            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var status = ResponseStatus.Ignore;

            if (message.NewValue != null)
            {
                var ticket = message.NewValue;
                // Only the ids, the operation date and the acting user are forwarded; no other
                // ticket fields reach the topic.
                var update = new TopicTicketUpdateModel
                {
                    TicketId = ticket.TicketId,
                    GroupId = ticket.GroupId,
                    UpdateDate = message.OperationDate,
                    UserInfoPublicId = message.UserId
                };

                // Processed is returned on success, so when statuses are combined with other
                // handlers, any higher-valued status they return still wins.
                status = TryDeliverMessage(update)
                             ? ResponseStatus.Processed
                             : ResponseStatus.Ignore;
            }

            log.TraceEnd();
            return status;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(TicketUpdateMessageHandler));
    }
}
