/*
 * Declares GetIndoorMapRequest, a MediatR request with no result that carries a single
 * TrkStartDeviceInfoResp.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Upload;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record GetIndoorMapRequest(TrkStartDeviceInfoResp Response) : IRequest;
