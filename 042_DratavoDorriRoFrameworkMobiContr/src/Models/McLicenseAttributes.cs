/*
 * Innermost license level holding the registration code and installation ID; McLicensingState
 * reaches it through LicenseAttributes, with wire names tied to the property names.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLicenseAttributes
    {
        [DataMember(Name = nameof(RegistrationCode))]
        public string RegistrationCode { get; set; }

        [DataMember(Name = nameof(InstallationId))]
        public string InstallationId { get; set; }
    }
}
