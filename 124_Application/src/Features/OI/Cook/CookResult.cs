/*
 * Holds seven lists of collected records (apps, locations, devices, battery and Wi-Fi); each list
 * starts empty and can be replaced only during initialization.
 */
namespace Application.Features.OI.Cook;

public record CookResult
{
    public List<ListedAppData> ListedApps { get; init; } = new();
    public List<UnlistedAppData> UnListedApps { get; init; } = new();
    public List<LocationData> LocationDatas { get; init; } = new();
    public List<DeviceData> DeviceDatas { get; init; } = new();
    public List<SmartBatteryData> SmartBatteryDatas { get; init; } = new();
    public List<WifiData> WifiDatas { get; init; } = new();
    public List<WifiInfo> WifiInfos { get; init; } = new();

    /// <summary>
    /// True only when all seven lists have no items; one item in any list makes the result
    /// non-empty.
    /// </summary>
    public bool IsEmpty()
    {
        return ListedApps.Count == 0 && UnListedApps.Count == 0
                                     && LocationDatas.Count == 0 && DeviceDatas.Count == 0
                                     && SmartBatteryDatas.Count == 0 && WifiDatas.Count == 0
                                     && WifiInfos.Count == 0;
    }

    public CookResult()
    {
    }
}
