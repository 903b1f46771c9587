/*
 * Base error payload sent as a request body: a details text plus an error code, with subtypes for
 * specific failures.
 */
using System.Text.Json.Serialization;

using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages
{
    /// <summary>
    /// Registers the four subtypes for System.Text.Json polymorphism, so a value typed as
    /// ExceptionMessage is written with a type discriminator and read back as the right subtype; a
    /// new subtype must be listed here to round-trip as itself.
    /// </summary>
    [JsonDerivedType(typeof(ExistingCallException), "ExistingCallException")]
    [JsonDerivedType(typeof(NoConnectionException), "NoConnectionException")]
    [JsonDerivedType(typeof(CallExpiryExceptionMessage), "CallExpiryExceptionMessage")]
    [JsonDerivedType(typeof(RoomParticipantLimitExceeded), "RoomParticipantLimitExceeded")]
    public class ExceptionMessage : RequestBody
    {
        /// <summary>
        /// Parameterless form used by subtypes without their own constructor and by
        /// deserialization: empty details and Generic code.
        /// </summary>
        public ExceptionMessage()
            : this(string.Empty)
        {
        }

        public ExceptionMessage(string detail, ErrorCode errorCode = ErrorCode.Generic)
        {
            Details = detail;
            ErrorCode = errorCode;
        }

        public string Details { get; set; }
        public ErrorCode ErrorCode { get; set; }
    }
}
