using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.MobiControl.Contracts.PublicApi.Annotations;
using Dratavo.MobiControl.Contracts.PublicApi.Properties;

namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// Represents the resource containing the parameters required to send an email device report
    /// </summary>
    public class EmailDeviceReportParameters
    {
        /// <summary>
        /// Determines the headers of the device report. Consult the device report schema reference for a list of supported headers.      
        /// </summary>
        [Required]
        public IEnumerable<string> FileHeaderFields { get; set; }

        /// <summary>
        /// Represents the group path from which you intend to display devices.
        /// </summary>
        public string GroupPath { get; set; }

        /// <summary>
        /// Determines whether the device report should include the devices from the sub display groups
        /// </summary>
        public bool IncludeSubgroups { get; set; }

        /// <summary>
        /// Represents the search keywords that should be used to narrow devices encapsulated by the device report
        /// </summary>
        public string SearchFilter { get; set; }

        /// <summary>
        /// Represents the name of the email profile that is to be used to deliver the device report
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string EmailProfileName { get; set; }

        /// <summary>
        /// Specifies the recipient of the To: field
        /// </summary>
        [CollectionValidation(typeof (EmailAddressAttribute), ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_invalidEmail")]
        public IEnumerable<string> ToAddresses { get; set; }

        /// <summary>
        /// Determines if the given To: field has to be appended or overwrite existing profile addresses
        /// </summary>
        public bool AppendAddresses { get; set; }

        /// <summary>
        /// Specifies the recipient of the CC: field
        /// </summary>
        [CollectionValidation(typeof(EmailAddressAttribute), ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_invalidEmail")]
        public IEnumerable<string> CcAddresses { get; set; }

        /// <summary>
        /// Specifies the recipient of the BCC: field
        /// </summary>
        [CollectionValidation(typeof(EmailAddressAttribute), ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "msg_invalidEmail")]
        public IEnumerable<string> BccAddresses { get; set; }

        /// <summary>
        /// Represents the subject field of the email message
        /// </summary>
        public string EmailSubject { get; set; }

        /// <summary>
        /// Represents the body of the email message.
        /// </summary>
        public string EmailBody { get; set; }
    }
}
