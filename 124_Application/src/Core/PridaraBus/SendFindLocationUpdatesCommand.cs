/*
 * Declares a request carrying the hunting device's location and another device's location.
 */
using Application.Core.PridaraBus.Models;
using Domain.ValueObjects;
namespace Application.Core.PridaraBus;
public record SendFindLocationUpdatesCommand(Coordinate HuntingDeviceLocation, Coordinate DeviceLocation) : IRequest;
