/*
 * MediatR request with no data that asks for the current agent status to be sent to the UI.
 */
using MediatR;

namespace Application.Core.PridaraBus;

public record SendAgentStatusCommand() : IRequest;
