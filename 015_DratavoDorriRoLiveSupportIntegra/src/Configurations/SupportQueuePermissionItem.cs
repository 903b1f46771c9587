/*
 * Pairs a role ID with one allowed flag, which the controller maps to the CreateConversation
 * permission.
 */
namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations
{
    public class SupportQueuePermissionItem
    {
        public int RoleId { get; set; }
        public bool IsAllowed { get; set; }
    }
}
