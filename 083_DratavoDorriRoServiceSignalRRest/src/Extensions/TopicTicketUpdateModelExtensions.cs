/*
 * Builds the ticket-updated topic descriptor from a ticket update model, using the same checks,
 * topic name and group context key as the ticket model extension. For equal ticket and group ids,
 * the descriptor it produces has the same field values as the one built from a TicketModel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Extensions
{
    public static class TopicTicketUpdateModelExtensions
    {
        public static TopicDescriptor ToTopicDescriptor(this TopicTicketUpdateModel ticketUpdate)
        {
            if (ticketUpdate == null)
            {
                // The parameter name is written as a literal here and must be kept in step by hand
                // if the parameter is renamed.
                throw new ArgumentNullException("ticketUpdate");
            }

            if (string.IsNullOrEmpty(ticketUpdate.TicketId))
            {
                throw new ArgumentException("TicketId should be provided");
            }

            if (ticketUpdate.GroupId <= 0)
            {
                // A GroupId of 0 or below is refused, which matches the rule in the ticket model
                // extension.
                throw new ArgumentException("Positive GroupId should be provided");
            }

            return new TopicDescriptor
            {
                TopicName = "topicTicketUpdated",
                EntityId = ticketUpdate.TicketId,
                Context = new Dictionary<string, string>
                          {
                              {TicketModelExtensions.ContextGroupKey, ticketUpdate.GroupId.ToString(CultureInfo.InvariantCulture)}
                          }
            };
        }
    }
}
