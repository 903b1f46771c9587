/*
 * MediatR request with no response value, carrying an optional parent list string.
 */
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;
public record GetDeviceGroupRequest(string ParentList = null!) : IRequest;
