/*
 * Describes one record tying a user and role to a session.
 */
namespace Dratavo.DorriRo.Framework.UsageStatistics.Models
{
    public interface IUserRoleTrackingModel
    {
        string User { get; set; }
        string Role { get; set; }
        string SessionId { get; set; }
    }
}
