using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// Represents an Email Profile
    /// </summary>
    public class EmailProfile
    {
        /// <summary>
        /// The name of the email profile. This acts as a unique identifier for the profile.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }

        /// <summary>
        /// The port number for the respective SMTP mail server.
        /// </summary>
        public int PortNumber { get; set; }

        /// <summary>
        /// The SMTP Mail Server hostname
        /// </summary>
        public string SmtpHostName { get; set; }

        /// <summary>
        /// The timeout of the email profile
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Determines if SSL should be used when communicating with the SMTP server.
        /// </summary>
        public bool UseSSL { get; set; }

        /// <summary>
        /// The username of the SMTP authentication
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The name of the email profile sender
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// The email profile priority.
        /// </summary>
        public short Priority { get; set; }
        
        /// <summary>
        /// The email address of the email profile
        /// </summary>
        public string SenderAddress { get; set; }

        /// <summary>
        /// The email profile message’s subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The email profile message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The recipients of the email of the email profile message
        /// </summary>
        public IEnumerable<EmailRecipient> Recipients { get; set; }

        /// <summary>
        /// A list of email schedules of the email profile.
        /// </summary>
        public IEnumerable<EmailSchedule> Schedules { get; set; }

        /// <summary>
        /// The scheduled timezone id.
        /// </summary>
        public string ScheduleTimeZoneId { get; set; }
    }
}
