/*
 * Carries one URL string for a helpdesk support ticket.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class HelpdeskSupportTicketInfo
    {
        public string HelpdeskSupportTicketUrl { get; set; }
    }
}
