/*
 * Cook validation failure with a fixed message saying there is no data to cook.
 */
namespace Domain.Errors;

public sealed record NoDataAvailableError() : CookValidationFailedError("No data available to Cook");
