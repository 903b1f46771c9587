using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

public class ProfileConfiguration<T> where T : BaseProfile
{
    // Profile configured as a default to use when rooms do not have an explicit profile ID configured for them
    public T Default { get; set; }
}
