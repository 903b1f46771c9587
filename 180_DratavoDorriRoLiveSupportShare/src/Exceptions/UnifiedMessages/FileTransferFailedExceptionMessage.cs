/*
 * Error payload whose code the caller chooses, with default detail text.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

public class FileTransferFailedExceptionMessage : ExceptionMessage
{
    public FileTransferFailedExceptionMessage(
        ErrorCode errorCode,
        string details = "File transfer failed") : base(details, errorCode)
    {
    }
}
