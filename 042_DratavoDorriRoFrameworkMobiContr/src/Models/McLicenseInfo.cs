/*
 * Top of the license response; the registration code sits at
 * ActivationState.LicensingState.LicenseAttributes, and each step may be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLicenseInfo
    {
        [DataMember(Name = nameof(ActivationState))]
        public McLicenseActivationState ActivationState { get; set; }
    }
}
