using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Device activation lock bypass status.
    /// </summary>
    [DataContract(Namespace = "http://dratavo.net/schemas/mobicontrol/deviceinformationmanagement")]
    public enum ActivationLockBypassStatus
    {
        /// <summary>
        /// Not applicable.
        /// </summary>
        [EnumMember]
        NotApplicable = 0,

        /// <summary>
        /// The bypass code is valid.
        /// </summary>
        [EnumMember]
        CodeValid = 1,

        /// <summary>
        /// The validity of the bypass code is undefined.
        /// </summary>
        [EnumMember]
        CodeValidityUndefined = 2,

        /// <summary>
        /// The bypass code is unavailable.
        /// </summary>
        [EnumMember]
        CodeUnavailable = 3,

        /// <summary>
        /// A bypass has been requested.
        /// </summary>
        [EnumMember]
        BypassRequested = 4
    }
}
