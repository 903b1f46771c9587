/*
 * Search result entry that wraps one McDeviceModel under Device; null if the payload omits it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McSearchResultItem
    {
        [DataMember]
        public McDeviceModel Device { get; set; }
    }
}
