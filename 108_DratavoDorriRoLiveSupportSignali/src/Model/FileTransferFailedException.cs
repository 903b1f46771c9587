using System.Net;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

/// <summary>
/// An exception that get's thrown when the initiation for a file transfer failed
/// </summary>
public class FileTransferFailedException : Exception
{ 
    public ErrorCode ErrorCode { get; }
    
    public HttpStatusCode Status { get; }

    /// <summary>
    /// With no arguments this reports a failed initialization as a Bad Request, and the exception
    /// message falls back to the default text.
    /// </summary>
    public FileTransferFailedException(
        ErrorCode errorCode = ErrorCode.FailedInitialization,
        HttpStatusCode status = HttpStatusCode.BadRequest,
        string? errorMessage = null) : base(errorMessage)
    {
        ErrorCode = errorCode;
        Status = status;
    }
}
