/*
 * Event list response with an orphan flag; Events is null, not empty, when omitted, so check
 * before enumerating.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class MobiControlEventResponse
    {
        [DataMember(Name = nameof(Events))]
        public IEnumerable<MobiControlEvent> Events { get; set; }

        [DataMember(Name = nameof(IsOrphan))]
        public bool IsOrphan { get; set; }
    }
}
