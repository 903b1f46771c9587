using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.ActionSchemas
{
    /// <summary>
    /// DeviceKind description
    /// </summary>
    public class DeviceKindSchema
    {
        /// <summary>
        /// Name of the action (Lock, Unlock, etc.)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The short description of the action
        /// </summary>
        public string Description1 { get; set; }

        /// <summary>
        /// The detailed description of the action
        /// </summary>        
        public string Description2 { get; set; }

        /// <summary>
        /// Identity of action object
        /// </summary>
        public int ObjectId { get; set; }

        /// <summary>
        /// URN of action object
        /// </summary>
        public string ObjectUrn { get; set; }

        /// <summary>
        /// If yes, this object can be instantiated multiple times
        /// </summary>
        public string MultipleInstances { get; set; }

        /// <summary>
        /// If "yes", it's a mandatory object
        /// </summary>
        public string Mandatory { get; set; }

        /// <summary>
        /// Action objects
        /// </summary>
        public IEnumerable<DeviceKindSchemaResource> Resources { get; set; }
    }
}
