/*
 * Holds the terms of a license as a data contract, signs and checks them with an RSA key, and
 * compares instances by value. Sign and Verify both build the same canonical string in
 * GetUnsignedLicense, so a signature covers only the start and end ticks, the two installation
 * ids, the user count and the numeric license type. Changing MCRegistrationCode, LastUpdateTime or
 * the error fields leaves an existing signature valid. Verify checks whatever LicenseSignature
 * holds, whether Sign set it or deserialization did. Status is not stored but recomputed from the
 * current UTC time on each read.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.Security
{
    [DataContract]
    public sealed class LicenseDetails : IEquatable<LicenseDetails>
    {
        [DataMember(Name = "licenseStartDate")]
        [Required]
        public DateTime? LicenseStartDate { get; set; }

        [DataMember(Name = "licenseEndDate")]
        [Required]
        public DateTime? LicenseEndDate { get; set; }

        [DataMember(Name = "licenseType")]
        [Required]
        [JsonConverter(typeof(StringEnumConverter))]
        public LicenseType LicenseType { get; set; }

        [DataMember(Name = "numberOfUsers")]
        [Required]
        public int NumberOfUsers { get; set; }

        [DataMember(Name = "mcRegistrationCode")]
        [Required]
        public string MCRegistrationCode { get; set; }

        [DataMember(Name = "mcInstallationId")]
        [Required]
        public string MCInstallationId { get; set; }

        [DataMember(Name = "dorriroInstallationId")]
        [Required]
        public string DorriRoInstallationId { get; set; }

        [DataMember(Name = "licenseSignature")]
        [Required]
        public string LicenseSignature { get; set; }

        [DataMember(Name = "lastUpdateTime")]
        public DateTime LastUpdateTime { get; set; }

        [DataMember(Name = "status")]
        [JsonConverter(typeof (StringEnumConverter))]
        public LicenseStatus Status
        {
            get
            {
                // An end date later than now gives Active whatever the start date is. Otherwise a
                // set start date gives Expired, and no start date gives Inactive. For example,
                // start set with end yesterday gives Expired, both null gives Inactive, and end
                // tomorrow with start null gives Active.
                return LicenseEndDate.HasValue && DateTime.UtcNow < LicenseEndDate.Value
                           ? LicenseStatus.Active
                           : LicenseStartDate.HasValue
                                 ? LicenseStatus.Expired
                                 : LicenseStatus.Inactive;
            }
        }

        [DataMember(Name = "errorMessage")]
        public string ErrorMessage { get; set; }

        [DataMember(Name = "errorStatus")]
        public LicenseDetailErrorStatus ErrorStatus { get; set; }


        /// <summary>
        /// Sign this license using the private key passed in.
        /// </summary>
        /// <param name="asymmetricKey"></param>
        public void Sign(IRsaKey asymmetricKey,Version version)
        {
            if (asymmetricKey == null)
            {
                throw new ArgumentNullException(nameof(asymmetricKey));
            }
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            string unsigned = GetUnsignedLicense();
            // The unsigned text is already built, but nothing is signed below 1.0.1: version 1.0.0
            // throws here and 1.0.1 goes on.
            if(version < new Version("1.0.1"))
            {
                throw new InvalidOperationException("Failed to sign license details");
            }
            // The hash choice depends only on the version, for example 24.9.0 passes false and
            // 25.1.0 passes true; what the flag does is up to the IRsaKey implementation.
            bool sha256 = version >= new Version("25.1.0");

            if (asymmetricKey.TrySign64(unsigned, sha256, out string signed))
            {
                // The signature is replaced only on success; on failure the exception leaves the
                // old LicenseSignature in place.
                this.LicenseSignature = signed;
            }
            else
            {
                throw new InvalidOperationException("Failed to sign license details");
            }
        }

        /// <summary>
        /// Verify the license using the public key passed in.
        /// </summary>
        /// <param name="asymmetricKey"></param>
        /// <returns></returns>
        public bool Verify(IRsaKey asymmetricKey)
        {
            if (asymmetricKey == null)
            {
                throw new ArgumentNullException(nameof(asymmetricKey));
            }

            string unsigned = GetUnsignedLicense();

            // A verification attempt that cannot complete is reported as an invalid license rather
            // than as an exception.
            if (!asymmetricKey.TryVerifySigning64(unsigned, LicenseSignature, out bool valid))
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Produces text such as
        /// {"Start":638000000000000000,"End":638300000000000000,"HdId":abc,"McId":def,"Users":5,"Type":1}.
        /// A missing date drops its key entirely, ids are written without quotes, and a null id
        /// leaves nothing after its colon. Changing any key, the order or the separators changes
        /// this text, so every signature made before the change will fail Verify.
        /// </summary>
        private string GetUnsignedLicense()
        {
            StringBuilder unsigned = new StringBuilder();

            unsigned.Append('{');

            if (this.LicenseStartDate.HasValue)
            {
                unsigned.Append("\"Start\":").Append(this.LicenseStartDate.Value.Ticks).Append(',');
            }
            if (this.LicenseEndDate.HasValue)
            {
                unsigned.Append("\"End\":").Append(this.LicenseEndDate.Value.Ticks).Append(',');
            }
            unsigned.Append("\"HdId\":").Append(this.DorriRoInstallationId).Append(',');
            unsigned.Append("\"McId\":").Append(this.MCInstallationId).Append(',');
            unsigned.Append("\"Users\":").Append(this.NumberOfUsers).Append(',');
            unsigned.Append("\"Type\":").Append((int)this.LicenseType);
            unsigned.Append('}');
            return unsigned.ToString();
        }

        /// <summary>
        /// Compare this license against another instance.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(LicenseDetails other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Nine fields are compared; ErrorMessage, ErrorStatus and the computed Status are
            // ignored, so two licenses differing only in error details are equal.
            return 
                this.LicenseStartDate == other.LicenseStartDate
                && this.LicenseEndDate == other.LicenseEndDate
                && (this.LicenseType == other.LicenseType)
                && (this.LicenseSignature == other.LicenseSignature)
                && (this.NumberOfUsers == other.NumberOfUsers)
                && (this.MCRegistrationCode == other.MCRegistrationCode)
                && (this.DorriRoInstallationId == other.DorriRoInstallationId)
                && (this.MCInstallationId == other.MCInstallationId)
                && (LastUpdateTime == other.LastUpdateTime);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact runtime type match is required before the cast in the typed Equals.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((LicenseDetails)obj);
        }

        /// <summary>
        /// XORs the hashes of the same nine fields Equals compares, so equal instances hash alike.
        /// All of these properties have setters, so an instance changed while held as a dictionary
        /// key or set member will no longer be found there.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            var hash = (LicenseStartDate.HasValue ? LicenseStartDate.GetHashCode() : 0) ^
                       (LicenseEndDate.HasValue ? LicenseEndDate.GetHashCode() : 0) ^
                       LicenseType.GetHashCode() ^
                       (LicenseSignature != null ? LicenseSignature.GetHashCode() : 0) ^
                       NumberOfUsers.GetHashCode() ^
                       (DorriRoInstallationId != null ? DorriRoInstallationId.GetHashCode() : 0) ^
                       (MCInstallationId != null ? MCInstallationId.GetHashCode() : 0) ^
                       (MCRegistrationCode != null ? MCRegistrationCode.GetHashCode() : 0);
            hash ^= LastUpdateTime.GetHashCode();
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            return hash;
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal; only when both sides exist does it
        /// defer to Equals.
        /// </summary>
        public static bool operator ==(LicenseDetails a, LicenseDetails b)
        {
            // Check for null values
            if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(LicenseDetails a, LicenseDetails b)
        {
            return !(a == b);
        }

        public LicenseDetails GetClone()
        {
            // Copies every settable property, including the error fields that Equals ignores;
            // Status needs no copying because it is computed.
            return new LicenseDetails
            {
                DorriRoInstallationId = this.DorriRoInstallationId,
                MCInstallationId = this.MCInstallationId,
                MCRegistrationCode = MCRegistrationCode,
                LastUpdateTime = this.LastUpdateTime,
                LicenseStartDate = this.LicenseStartDate,
                LicenseEndDate = this.LicenseEndDate,
                LicenseSignature = this.LicenseSignature,
                LicenseType = LicenseType,
                NumberOfUsers = NumberOfUsers,
                ErrorStatus = ErrorStatus,
                ErrorMessage = ErrorMessage
            };
        }
    }
}
