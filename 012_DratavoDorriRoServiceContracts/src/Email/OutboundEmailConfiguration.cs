namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// The settings of a mailbox e-mails are sent from
    /// </summary>
    public class OutboundEmailConfiguration
    {
        /// <summary>
        /// The sender's address
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// The sender's display name
        /// </summary>
        public string? FromName { get; set; }

        /// <summary>
        /// Whether outbound e-mail is on for the group
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
