namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// The settings of a mailbox e-mails are received in
    /// </summary>
    public class InboundEmailConfiguration
    {
        /// <summary>
        /// The mailbox's address
        /// </summary>
        public string? Email { get; set; }

        /// <summary>
        /// The login of the mailbox
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// The mail server's host name
        /// </summary>
        public string? Host { get; set; }
    }
}
