/*
 * Registers AutoMapper maps from a message header to any typed message, and between typed messages
 * of the same open generic type.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.Mellerex.Share.Utils.Mapper.Profiles;

using AutoMapper;

public class UnifiedMessageProfile : Profile
{
    public UnifiedMessageProfile()
    {
        CreateMap(typeof(UnifiedMessageHeader), typeof(UnifiedMessage<>));

        CreateMap(typeof(UnifiedMessage<>), typeof(UnifiedMessage<>));
    }
}
