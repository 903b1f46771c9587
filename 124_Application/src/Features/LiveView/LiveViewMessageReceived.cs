/*
 * A MediatR notification that carries one incoming live view message to its handlers.
 */
using Application.Features.LiveView.Contracts;
using MediatR;
namespace Application.Features.LiveView;

public record LiveViewMessageReceived(LvMessage Message) : INotification;
