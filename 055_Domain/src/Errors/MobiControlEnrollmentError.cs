/*
 * Abstract base grouping enrollment failures; subclasses hand their message to BaseDomainError.
 */
using Domain.Abstractions;

namespace Domain.Errors;

public abstract record MobiControlEnrollmentError(string Message) : BaseDomainError(Message);
