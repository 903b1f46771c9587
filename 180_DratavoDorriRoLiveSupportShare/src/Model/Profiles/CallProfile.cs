/*
 * A service profile that also fixes the call type for its rooms.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;

public class CallProfile : BaseServiceProfile
{
    public CallType CallType { get; set; }
}
