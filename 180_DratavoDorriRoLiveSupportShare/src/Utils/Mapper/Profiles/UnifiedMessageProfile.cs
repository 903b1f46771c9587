using AutoMapper;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Mapper.Profiles;

public class UnifiedMessageProfile : Profile
{
    public UnifiedMessageProfile()
    {
        // Maps a header onto a typed message and copies typed messages; both maps are open
        // generics, so any body type is covered.
        CreateMap(typeof(UnifiedMessageHeader), typeof(UnifiedMessage<>));
        CreateMap(typeof(UnifiedMessage<>), typeof(UnifiedMessage<>));
    }
}
