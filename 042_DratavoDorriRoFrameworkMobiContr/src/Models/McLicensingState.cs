/*
 * Holds the license attributes one step above the codes; the wire name comes from nameof, so a
 * rename changes the field.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McLicensingState
    {
        [DataMember(Name = nameof(LicenseAttributes))]
        public McLicenseAttributes LicenseAttributes { get; set; }
    }
}
