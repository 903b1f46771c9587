/*
 * Defines a MediatR request that carries no data and returns no value.
 */
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindDevSessionsRequest : IRequest;
