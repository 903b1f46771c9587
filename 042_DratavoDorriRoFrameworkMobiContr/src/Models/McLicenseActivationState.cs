/*
 * Middle link of the license chain, between McLicenseInfo and McLicensingState; deserialization
 * leaves it null when absent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLicenseActivationState
    {
        [DataMember(Name = nameof(LicensingState))]
        public McLicensingState LicensingState { get; set; }
    }
}
