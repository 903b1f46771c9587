/*
 * Cook validation failure with a fixed message saying the device ID is unavailable.
 */
namespace Domain.Errors;

public sealed record DeviceIdUnavailableError() : CookValidationFailedError("Device ID unavailable");
