/*
 * Extends DirectoryEntry with user fields: Upn, email, name parts, phone, domain, display name,
 * password expiry and three custom properties. All of them are plain settable values with no
 * validation attributes, and PasswordExpiryDate may be null. The constructor fixes Kind to User,
 * so code holding only a DirectoryEntry can branch on Kind instead of on the runtime type.
 */
using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Directories
{
    /// <summary>
    /// Represents a single LDAP user
    /// </summary>
    public class DirectoryUser : DirectoryEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryUser"/> class.
        /// </summary>
        public DirectoryUser()
        {
            // Kind has a public setter on the base class, so a deserializer or caller can still
            // overwrite it after construction. Kind and the runtime type agree only while nobody
            // does.
            Kind = DirectoryEntryKind.User;
        }

        /// <summary>
        /// Represents the UPN of the user
        /// </summary>
        public string Upn { get; set; }

        /// <summary>
        /// Represents the email address of the user
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Represents the first name of the user
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Represents the last name of the user
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Represents the middle name of the user
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// Represents the password expiry date of the user
        /// </summary>
        public DateTime? PasswordExpiryDate { get; set; }

        /// <summary>
        /// Represents the phone number of the user
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Represents the domain name of the user
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Represents the display name of the user
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Represents the custom property 1 of the user
        /// </summary>
        public string CustomProperty1 { get; set; }

        /// <summary>
        /// Represents the custom property 2 of the user
        /// </summary>
        public string CustomProperty2 { get; set; }

        /// <summary>
        /// Represents the custom property 3 of the user
        /// </summary>
        public string CustomProperty3 { get; set; }
    }
}
