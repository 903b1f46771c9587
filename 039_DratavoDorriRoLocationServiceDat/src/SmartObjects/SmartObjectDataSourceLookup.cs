namespace Dratavo.DorriRo.LocationService.Database.Access.SmartObjects
{
    /// <summary>
    /// Lookup/reference entity for smart object data sources.
    /// </summary>
    public class SmartObjectDataSourceLookup
    {
        /// <summary>
        /// Gets or sets the data source identifier.
        /// </summary>
        public short Id { get; set; }

        /// <summary>
        /// Gets or sets the data source name.
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
