/*
 * Configuration section holding the default profile for profile type T.
 */
using Dratavo.Mellerex.Share.Model.Profiles;

namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class ProfileConfiguration<T> where T : BaseProfile
    {
        public T Default { get; set; }
    }
}
