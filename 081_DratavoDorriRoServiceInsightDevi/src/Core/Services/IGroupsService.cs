/*
 * Returns the groups for a profile id, as a string.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Services
{
    public interface IGroupsService
    {
        string GetByProfileId(int profileId);
    }
}
