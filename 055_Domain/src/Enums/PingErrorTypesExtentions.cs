/*
 * Turns a ping error kind into a readable message for display.
 */
namespace Domain.Enums;

public static class PingErrorTypesExtentions
{
    /// <summary>
    /// Other, and any value outside the named cases (including a cast of an undefined number),
    /// returns an empty string instead of throwing.
    /// </summary>
    public static string GetMessage(this PingErrorType type) =>
        type switch
        {
            PingErrorType.TimedOut => "Request timed out",
            PingErrorType.Unauthorized => "Unauthorized",
            PingErrorType.UnknownHost => "Unknown Host",
            PingErrorType.DestinationHostUnreachable => "Destination host unreachable",
            PingErrorType.TtlExpired => "Time to live exceeded",
            PingErrorType.Other => "",
            _ => "",
        };
}
