namespace Application.Features.OI.Cook.Cookers.DataUsed;

/// <summary>
/// App ids of the per-network rows the app data cooker sends in place of single apps; the values
/// follow the connection type ids (1 cellular, 2 Wi-Fi, 3 ethernet, 4 roaming).
/// </summary>
public enum KnownListedAppKinds
{
    APPLICATION_ID_CELLULAR = 1,
    APPLICATION_ID_WIFI = 2,
    APPLICATION_ID_ETHERNET = 3,
    APPLICATION_ID_ROAMING = 4
}
