/*
 * Error value made only of an integer code; records compare by that code.
 */
namespace Application.Features.FMD.Errors;

public record FMDError(int Code);
