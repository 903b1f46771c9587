namespace Ida.Server.Services;

/// <summary>
/// Decommission state of a smart battery as the database stores it (landanix_GetDecommissionStatus);
/// sent to devices in the config sync message. Kept here, in the namespace the LANDANIX server uses,
/// because this contracts library cannot refer to the server.
/// </summary>
public enum BatteryDecommissionStatus
{
}
