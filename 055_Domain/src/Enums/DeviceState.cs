/*
 * Device power state; AWAKE is 0, so it is the default.
 */
namespace Domain.Enums;

public enum DeviceState {
    AWAKE = 0,
    SLEEP = 1
}
