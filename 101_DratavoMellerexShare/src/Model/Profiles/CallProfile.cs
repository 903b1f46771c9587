/*
 * Call profile adding the call type, which CallConfiguration reads through its Profile.
 */
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.Share.Model.Profiles
{
    public class CallProfile : BaseServiceProfile
    {
        public CallType CallType { get; set; }
    }
}
