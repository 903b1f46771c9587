using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.Reporter
{
    /// <summary>
    /// A reporter model
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class ReporterModel
    {
        /// <summary>
        /// The Reporter Id.
        /// </summary>
        [DataMember(Name = "reporterId")]
        public Guid? ReporterId { get; set; }

        /// <summary>
        /// The first name of the reporter
        /// </summary>
        [DataMember(Name = "firstName")]
        [Required]
        [RegularExpression("^\\p{L}[\\p{L} '-]*$")]
        [StringLength(30, MinimumLength = 2)]
        public string? FirstName { get; set; }

        /// <summary>
        /// The last name of the reporter
        /// </summary>
        [DataMember(Name = "lastName")]
        [Required]
        [RegularExpression("^\\p{L}[\\p{L} '-]*$")]
        [StringLength(30, MinimumLength = 2)]
        public string? LastName { get; set; }

        /// <summary>
        /// The email of the reporter
        /// </summary>
        [DataMember(Name = "email")]
        [StringLength(254)]
        [RegularExpression("^(([^<>()\\[\\]\\\\.,;:\\s@\"]+(\\.[^<>()\\[\\]\\\\.,;:\\s@\"]+)*)|(\".+\"))@((\\[(([0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3})|([0-9a-fA-F\\:]))+])|(([\\p{L}\\-0-9]+\\.)+[\\p{L}]{2,}))$")]
        public string? Email { get; set; }

        /// <summary>
        /// The phonenumber of the reporter
        /// </summary>
        [DataMember(Name = "phoneNumber")]
        [StringLength(30)]
        [RegularExpression("^[xX\\+\\-\\(\\)\\d\\s]+$")]
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets FullName
        /// </summary>
        [DataMember(Name = "fullName")]
        public string? FullName { get; set; }

        /// <summary>
        /// Is Editable
        /// </summary>
        [DataMember(Name = "isEditable")]
        public bool IsEditable { get; set; }

        /// <summary>
        /// Kind of UM User
        /// </summary>
        [DataMember(Name = "kind")]
        public string? Kind { get; set; }

        /// <summary>
        /// The LDAP user name
        /// </summary>
        [DataMember(Name = "name")]
        public string? Name { get; set; }

        /// <summary>
        /// The LDAP user domain
        /// </summary>
        [DataMember(Name = "domain")]
        public string? Domain { get; set; }
    }

    /// <summary>
    /// ReporterModelCompare
    /// </summary>
    public class ReporterModelCompare : IEqualityComparer<ReporterModel>
    {
        /// <summary>
        /// FNV-1a 32-bit constants; only the seed and prime are taken from it, since each field's
        /// own hash code is mixed in rather than single bytes.
        /// </summary>
        private const int PRIME_FOR_32BIT_HASH_FNV1a = 16777619;

        /// <summary>
        /// unchecked is required because 2166136261 exceeds int.MaxValue and wraps to a negative
        /// int.
        /// </summary>
        private const int INIT_VAL_FOR_32BIT_HASH_FNV1a = unchecked((int)2166136261);

        /// <summary>
        /// Equals logic for the ReporterModel
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(ReporterModel x, ReporterModel y)
        {
            //matching logic: the reporter name AND kind AND domain
            return ((x == null && y == null)
                    || (x != null && y != null
                        && (x.Name == y.Name && x.Kind == y.Kind && x.Domain == y.Domain)));
        }

        /// <summary>
        /// get the hash code
        /// Use the FNV-1a hash(32bits) which is a simple hashing algorithm offering good dispersion. This makes using
        /// GetHashCode of two different objects more likely to return unique values. It is not secure, meaning it is more
        /// vulnerable to deliberate collisions so it should not be used for critical operations where malicious data might
        /// be introduced.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(ReporterModel obj)
        {
            var hashCode = INIT_VAL_FOR_32BIT_HASH_FNV1a;
            if (obj != null)
            {
                // Hash uses the same three fields as Equals, in a fixed order, so equal reporters
                // always hash alike; overflow wraps since the project's default context is
                // unchecked.
                hashCode = hashCode * PRIME_FOR_32BIT_HASH_FNV1a ^ (obj.Name?.GetHashCode() ?? 0);
                hashCode = hashCode * PRIME_FOR_32BIT_HASH_FNV1a ^ (obj.Kind?.GetHashCode() ?? 0);
                hashCode = hashCode * PRIME_FOR_32BIT_HASH_FNV1a ^ (obj.Domain?.GetHashCode() ?? 0);
            }
            return hashCode;
        }
    }

    /// <summary>
    /// ReporterModelIdComparer
    /// </summary>
    public class ReporterModelIdComparer : IEqualityComparer<ReporterModel>
    {
        private const int PRIME_FOR_32BIT_HASH_FNV1a = 16777619;

        private const int INIT_VAL_FOR_32BIT_HASH_FNV1a = unchecked((int)2166136261);

        /// <summary>
        /// Equals logic for the ReporterModel
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(ReporterModel x, ReporterModel y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x != null && y != null)
            {
                // Ids are compared as nullable values; a null ReporterId on only one side
                // returns false.
                return x.ReporterId == y.ReporterId;
            }
            return false;
        }

        /// <summary>
        /// get the hash code
        /// Use the FNV-1a hash(32bits) which is a simple hashing algorithm offering good dispersion. This makes using
        /// GetHashCode of two different objects more likely to return unique values. It is not secure, meaning it is more
        /// vulnerable to deliberate collisions so it should not be used for critical operations where malicious data might
        /// be introduced.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(ReporterModel obj)
        {
            var hashCode = INIT_VAL_FOR_32BIT_HASH_FNV1a;
            if (obj != null)
            {
                // A null ReporterId hashes as 0 here, matching how Equals compares null ids.
                hashCode = hashCode * PRIME_FOR_32BIT_HASH_FNV1a ^ obj.ReporterId.GetHashCode();
            }
            return hashCode;
        }
    }
}
