namespace Domain.Enums;

/// <summary>
/// Zero means success. Any other value is a failure cause.
/// </summary>
public enum FtpUploadStatus {
    SUCCESS = 0,
    NO_INTERNET = 1,
    SSH_EXCEPTION = 2,
    // Names the callers use
    Succeeded = SUCCESS,
    SshFailed = SSH_EXCEPTION,
    FtpFailed = 3
}
