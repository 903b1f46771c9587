/*
 * Holds the single on/off switch for external incidents, and the whole class is tied to the
 * EnableExternalIncident feature toggle.
 */
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core.Attributes;
using System.ComponentModel;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    /// <summary>
    /// Controls the operation of the External Incident system
    /// </summary>
    [FeatureToggle("EnableExternalIncident")]
    public class ExternalIncidentSettings
    {
        /// <summary>
        /// Read from ExternalIncident.Enabled, stored unencrypted, not per group and not
        /// user-accessible; declared default false.
        /// </summary>
        [ConfigurationSetting("ExternalIncident.Enabled", UserAccessSetting = UserAccessTypes.None, IsGroupSetting = false, EncryptToStorage = false)]
        [DefaultValue(false)]
        public bool Enabled { get; init; }
    }
}
