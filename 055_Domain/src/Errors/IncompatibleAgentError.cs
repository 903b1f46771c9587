/*
 * Cook validation failure with a fixed message saying the agent is incompatible with the server.
 */
namespace Domain.Errors;

public sealed record IncompatibleAgentError() : CookValidationFailedError("Current PRIDARA is incompatible with the server");
