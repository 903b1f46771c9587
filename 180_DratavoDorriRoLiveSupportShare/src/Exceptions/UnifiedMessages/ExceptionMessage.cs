/*
 * Base error payload sent as a RequestBody, holding a detail string and an ErrorCode. The
 * JsonDerivedType attributes make System.Text.Json write a type discriminator named after each
 * listed subclass. When the declared type is ExceptionMessage, it reads that discriminator back
 * into the matching subclass.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

using System.Text.Json.Serialization;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

[JsonDerivedType(typeof(ExistingCallException), nameof(ExistingCallException))]
[JsonDerivedType(typeof(NoConnectionException), nameof(NoConnectionException))]
[JsonDerivedType(typeof(CallExpiryExceptionMessage), nameof(CallExpiryExceptionMessage))]
[JsonDerivedType(typeof(RoomParticipantLimitExceeded), nameof(RoomParticipantLimitExceeded))]
[JsonDerivedType(typeof(FileTransferFailedExceptionMessage), nameof(FileTransferFailedExceptionMessage))]
public class ExceptionMessage : RequestBody
{
    public ExceptionMessage(string detail, ErrorCode errorCode = ErrorCode.Generic)
    {
        this.Details = detail;
        this.ErrorCode = errorCode;
    }

    /// <summary>
    /// Used by subclasses that declare no constructor of their own. It gives empty details and
    /// ErrorCode.Generic.
    /// </summary>
    public ExceptionMessage()
        : this(string.Empty, ErrorCode.Generic)
    {
    }

    /// <summary>
    /// Detail message.
    /// </summary>
    public string Details { get; set; }

    /// <summary>
    /// Error code.
    /// </summary>
    public ErrorCode ErrorCode { get; set; }
}
