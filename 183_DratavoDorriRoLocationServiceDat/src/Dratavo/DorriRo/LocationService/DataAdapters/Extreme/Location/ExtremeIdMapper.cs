namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location
{
    /// <summary>
    /// Utility class to map Extreme building-floor strings to outgoing floor Ids and vice versa
    /// </summary>
    public static class ExtremeIdMapper
    {
        /// <summary>
        /// Builds an incoming floor id string given building and floor.
        /// </summary>
        /// <param name="building"></param>
        /// <param name="floor"></param>
        /// <returns></returns>
        public static string BuildIncomingId(string building, string floor) => $"{building}|{floor}";



    }
}
