/*
 * Cook validation failure with a fixed message for no connection, cellular or roaming.
 */
namespace Domain.Errors;

public sealed record CellularOrRoamingError() : CookValidationFailedError("No connection or on cellular/roaming");
