/*
 * Cook validation failure with a fixed message for a missing COMM server connection.
 */
namespace Domain.Errors;

public sealed record CommNotConnectedError() : CookValidationFailedError("No COMM connection with server");
