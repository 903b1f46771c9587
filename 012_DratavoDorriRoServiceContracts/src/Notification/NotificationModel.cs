using System.Collections.Generic;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Service.Contracts.Email;

namespace Dratavo.DorriRo.Service.Contracts.Notification
{
    /// <summary>
    /// A notification model
    /// </summary>
    [DataContract]
    public class NotificationModel
    {
        /// <summary>
        /// The notification id
        /// </summary>
        [DataMember(Name = "notificationId")]
        public int NotificationId { get; set; }

        /// <summary>
        /// The notification name
        /// </summary>
        [DataMember(Name = "name")]
        public string? Name { get; set; }

        /// <summary>
        /// Notification description. May be blank
        /// </summary>
        [DataMember(Name = "description")]
        public string? Description { get; set; }

        /// <summary>
        /// Email template name
        /// </summary>
        [DataMember(Name = "emailTemplateName")]
        public string? EmailTemplateName { get; set; }

        /// <summary>
        /// Notification icon URI. If blank, default icon is used.
        /// </summary>
        [DataMember(Name = "iconUri")]
        public string? IconUri { get; set; }

        /// <summary>
        /// Is notification enabled
        /// </summary>
        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Does notification supports recipients
        /// </summary>
        [DataMember(Name = "supportsRecipients")]
        public bool SupportsRecipients { get; set; }

        /// <summary>
        /// Email recipients for notification
        /// </summary>
        [DataMember(Name = "recipients")]
        public IEnumerable<EmailAddressModel>? Recipients { get; set; }
    }
}
