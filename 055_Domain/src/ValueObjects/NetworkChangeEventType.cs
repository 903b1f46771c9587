/*
 * Names the kinds of network change an event can report.
 */
namespace Domain.ValueObjects;

public enum NetworkChangeEventType
{
    ENROLL,
    CONNECT,
    DISCONNECT,
    STRENGTH_CHANGED,
    Active,
    /// <summary>
    /// Alias with CONNECT's value, so the two compare equal.
    /// </summary>
    Connect = CONNECT,
}
