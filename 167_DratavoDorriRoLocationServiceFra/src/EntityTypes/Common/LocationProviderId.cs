namespace Dratavo.DorriRo.LocationService.Framework.Core.EntityTypes.Common
{
    /// <summary>
    /// Topic id (tId) of a device's location entry: the main location and the address derived from it.
    /// </summary>
    public enum LocationProviderId
    {
        Main,
        Address
    }
}
