/*
 * Registers an AutoMapper open generic map from ConnectionMessage<> to itself, so the mapper can
 * map each closed ConnectionMessage type.
 */
using AutoMapper;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;

namespace Dratavo.Mellerex.CallService.Implementation.Utils.Mapper
{
    public class ConnectionMessageProfile : Profile
    {
        public ConnectionMessageProfile()
        {
            CreateMap(typeof(ConnectionMessage<>), typeof(ConnectionMessage<>));
        }
    }
}
