/*
 * Turns a ticket into the descriptor of the ticket-updated topic, which carries the ticket id as
 * entity and the group id as a context entry. Missing or invalid ids are rejected before any
 * descriptor is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.Contracts.Ticket;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Extensions
{
    public static class TicketModelExtensions
    {
        /// <summary>
        /// Context key under which the group id is stored; the update-model extension reuses it so
        /// that both descriptors use the same key.
        /// </summary>
        public const string ContextGroupKey = "Group";

        public static TopicDescriptor ToTopicDescriptor(this TicketModel ticket)
        {
            if (ticket == null)
            {
                throw new ArgumentNullException(nameof(ticket));
            }

            if (string.IsNullOrEmpty(ticket.TicketId))
            {
                throw new ArgumentException("TicketId should be provided");
            }

            // Zero and negative group ids both throw, so every descriptor carries a group of at
            // least 1.
            if (ticket.GroupId <= 0)
            {
                throw new ArgumentException("Positive GroupId should be provided");
            }

            // The group id is formatted with the invariant culture, so group 42 always becomes the
            // string "42" whatever the server culture.
            return new TopicDescriptor
            {
                TopicName = "topicTicketUpdated",
                EntityId = ticket.TicketId,
                Context = new Dictionary<string, string>
                {
                    {ContextGroupKey, ticket.GroupId.ToString(CultureInfo.InvariantCulture)}
                }
            };
        }
    }
}
