/*
 * Declares configuration lookups; GetConfig takes the user id as a Guid, while the other
 * user-scoped methods take it as a string.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public interface IConfigService
{
    string GetConfig(Guid userId);

    string GetDefaultHomePageConfig(string userId, string pageId);

    string GetGDPRSearchResult(string userId, string searchString);

    void SetDeviceName(string userId, string devId); 

    string GetDeviceModels();

    string GetPartNumbers();
}
