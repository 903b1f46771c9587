/*
 * Registers an open-generic AutoMapper map from ConnectionMessage<T> to the same type, so any
 * closed form of it can be copied member by member.
 */
#nullable enable 
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Utils.Mapper;

[ExcludeFromCodeCoverage]
public class ConnectionMessageProfile : Profile
{
    public ConnectionMessageProfile()
    {
        this.CreateMap(typeof(ConnectionMessage<>), typeof(ConnectionMessage<>));
    }
}
