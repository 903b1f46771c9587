/*
 * Ping failure kinds starting at 1, so the default 0 matches no member; aliases reuse 1 and 6.
 */
namespace Domain.Enums;

public enum PingErrorType
{
    TimedOut = 1,
    Unauthorized = 2,
    UnknownHost = 3,
    DestinationHostUnreachable = 4,
    TtlExpired = 5,
    Other = 6,
    // Names the callers use
    TimeOut = TimedOut,
    DestinationProhibited = 7,
    NoReply = 8,
    UnknownError = Other,
    Unavailable = 9
}
