namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// Represents a recipient of an email profile.
    /// </summary>
    public class EmailRecipient
    {
        /// <summary>
        /// Email address of the recipient
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The name of the recipient.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the email profile message’s receiving party.
        /// </summary>
        public EmailRecipientType EmailType { get; set; }

        /// <summary>
        /// Whether or not the email recipient is enabled for messaging.
        /// </summary>
        public bool Enabled { get; set; }

    }
}
