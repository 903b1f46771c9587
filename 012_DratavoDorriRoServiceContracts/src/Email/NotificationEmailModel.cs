using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Email
{
    /// <summary>
    /// An e-mail built from a named notification template
    /// </summary>
    [DataContract]
    public class NotificationEmailModel
    {
        /// <summary>
        /// The recipients' addresses
        /// </summary>
        [DataMember(Name = "recipients")]
        public IEnumerable<string>? Recipients { get; set; }

        /// <summary>
        /// The name of the notification whose template is used
        /// </summary>
        [DataMember(Name = "notificationName")]
        public string? NotificationName { get; set; }

        /// <summary>
        /// The values the template's placeholders take, by name
        /// </summary>
        [DataMember(Name = "templateObjects")]
        public IDictionary<string, object>? TemplateObjects { get; set; }

        /// <summary>
        /// The caption of the unsubscribe link. May be blank
        /// </summary>
        [DataMember(Name = "unsubscribeCaption")]
        public string? UnsubscribeCaption { get; set; }
    }
}
