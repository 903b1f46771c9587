/*
 * Abstract record base for domain errors, carrying only a message.
 */
namespace Domain.Errors;

public abstract record BaseDomainError(string Message);
