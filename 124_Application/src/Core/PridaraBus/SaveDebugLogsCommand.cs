/*
 * MediatR request carrying the directory that debug logs should be exported into.
 */
using MediatR;

namespace Application.Core.PridaraBus;

public record SaveDebugLogsCommand(string Target) : IRequest;
