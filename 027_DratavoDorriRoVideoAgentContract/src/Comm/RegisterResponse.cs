#nullable enable

namespace Dratavo.DorriRo.VideoAgent.Contracts.Comm;

/// <summary>
/// Zero is Unknown, so an unset or default code never reads as Success.
/// </summary>
public enum RegisterErrorCode
{
    Unknown = 0,
    Success = 1,
    NewTokenIssued = 2,
    ErrorAlreadyRegistered = 3,
    ErrorMobiControlClientError = 4,

    // Other names of the codes above, as the agent and the server name them.
    NoError = Success,
    TokenIssued = NewTokenIssued,
    InvalidSystemToken = NewTokenIssued,
    Failure = ErrorAlreadyRegistered,
    InternalError = ErrorMobiControlClientError
}

public class RegisterResponse
{
    public RegisterErrorCode ErrorCode { get; }

    /// <summary>
    /// The code is fixed at construction; ErrorCode has no setter.
    /// </summary>
    public RegisterResponse(RegisterErrorCode errorCode)
    {
        ErrorCode = errorCode;
    }
}
