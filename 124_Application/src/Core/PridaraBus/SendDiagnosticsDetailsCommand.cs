/*
 * Declares a parameterless MediatR request that returns no response.
 */
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using System.Runtime.CompilerServices;
using static Application.Features.FMD.Fixtures;

namespace Application.Core.PridaraBus;

public record SendDiagnosticsDetailsCommand() : IRequest;
