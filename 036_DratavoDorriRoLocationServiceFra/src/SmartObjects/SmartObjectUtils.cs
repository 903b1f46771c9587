namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects
{
    /// <summary>
    /// Utility methods for smart object.
    /// </summary>
    public static class SmartObjectUtils
    {
        /// <summary>
        /// Determines whether a smart object is read only by its source.
        /// </summary>
        /// <param name="source">The data source.</param>
        /// <returns>Whether the smart object is read only.</returns>
        public static bool IsReadOnly(this SmartObjectDataSource source)
        {
            // Objects synced from these two sources are read-only; every other source, including
            // any added to the enum later, counts as editable.
            return source is SmartObjectDataSource.MobiControlWarehouse or SmartObjectDataSource.MobiControlEnterpriseWifi;
        }
    }
}
