/*
 * Signal quality categories numbered 0 to 4, defaulting to NO_SIGNAL.
 */
namespace Domain.Enums;

public enum SignalStatus {
    NO_SIGNAL,
    GOOD,
    AVERAGE,
    BAD,
    NO_DATA
}
