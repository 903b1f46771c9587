/*
 * Data contract for one compliance check: a type string and a nullable result that stays null when
 * no value is supplied.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McComplianceItem
    {
        [DataMember]
        public string ComplianceType { get; set; }

        [DataMember]
        public bool? ComplianceValue { get; set; }        
    }
}
