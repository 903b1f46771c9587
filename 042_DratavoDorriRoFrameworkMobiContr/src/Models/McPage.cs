/*
 * Generic result page holding items in Results; the {0} in the contract name takes T's contract
 * name, so each item type gets its own contract, with an empty namespace.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract(Name = "PageOf{0}", Namespace = "")]
    [ExcludeFromCodeCoverage]
    public class McPage<T>
    {
        [DataMember]
        public IEnumerable<T> Results { get; set; }
    }
}
