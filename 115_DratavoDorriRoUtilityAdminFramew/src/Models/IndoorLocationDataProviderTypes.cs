namespace Dratavo.DorriRo.Utility.Admin.Framework.Models;

/// <summary>Location data providers; the values match DataProviderType.</summary>
public enum IndoorLocationDataProviderTypes : short
{
    MobiControl = 0,
    Cisco = 1,
    Extreme = 2,
    Juniper = 3,
    Aruba = 4
}
