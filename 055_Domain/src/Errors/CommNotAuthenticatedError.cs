/*
 * Cook validation failure with a fixed message for an unauthenticated COMM server connection.
 */
namespace Domain.Errors;

public sealed record CommNotAuthenticatedError() : CookValidationFailedError("COMM connection with server unauthenticated");
