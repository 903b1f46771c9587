/*
 * Abstract base grouping cook validation failures; subclasses hand their message to
 * BaseDomainError.
 */
using Domain.Abstractions;

namespace Domain.Errors;

public abstract record CookValidationFailedError(string Message) : BaseDomainError(Message);
