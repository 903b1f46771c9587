/*
 * Two flags restricting room invites and room closing to the caller.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class RoomConstraints
{
    public bool OnlyAllowCallerInvite { get; set; }
    public bool OnlyAllowCallerClose { get; set; }
}
