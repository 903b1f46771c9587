namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    /// <summary>
    /// The action object schema describes individual properties of the device action.
    /// </summary>
    public class DeviceKindSchemaResource
    {
        /// <summary>
        /// Identity of resource (aka property)
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of resource
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Operation types allowed on the resource
        /// </summary>
        public string Operations { get; set; }

        /// <summary>
        /// If yes, this resource can be instantiated multiple times
        /// </summary>
        public string MultipleInstances { get; set; }

        /// <summary>
        /// If yes, this resource is mandatory
        /// </summary>
        public string Mandatory { get; set; }

        /// <summary>
        /// Type of resource
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Range for linear or set of values for enumeration
        /// </summary>
        public string RangeEnumeration { get; set; }

        /// <summary>
        /// Measurement units of the resource, if applicable
        /// </summary>
        public string Units { get; set; }

        /// <summary>
        /// Resource description, if available
        /// </summary>
        public string Description { get; set; }
    }
}
