using AutoMapper;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Mapper.Profiles;

public class UnifiedMessageProfile : Profile
{
    private static readonly string[] NonHeaderMembers =
        ["Body", "OriginalBody", "ObjectType", "OriginalMessage"];

    public UnifiedMessageProfile()
    {
        // Maps a header onto a typed message and copies typed messages; both maps are open
        // generics, so any body type is covered. Body, OriginalBody, ObjectType and
        // OriginalMessage are not header fields: they stay out of the mapping.
        foreach (var map in new[] { CreateMap(typeof(UnifiedMessageHeader), typeof(UnifiedMessage<>)),
                                    CreateMap(typeof(UnifiedMessage<>), typeof(UnifiedMessage<>)) })
        {
            foreach (var member in NonHeaderMembers)
            {
                map.ForMember(member, options => options.Ignore());
            }
        }
    }
}
