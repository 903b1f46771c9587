using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Represents the integration configuration.
    /// </summary>
    [DataContract]
    public class MCIntegrateConfiguration
    {
        /// <summary>
        /// Gets or sets the MC AA Client Id.
        /// </summary>
        [DataMember(Name = "mcClientId")]
        public string MCClientId { get; set; }

        /// <summary>
        /// Gets or sets the name of the MC connection.
        /// </summary>
        [ConfigurationSetting("MCIntegrateConfiguration.MCConnectionName")]
        [DataMember(Name = "mcConnectionName")]
        public string MCConnectionName { get; set; }
    }
}
