/*
 * MediatR request with no data that makes the handler send a ping over the UI connection.
 */
using MediatR;

namespace Application.Core.PridaraBus;

public record PingPridaraUiCommand : IRequest;
