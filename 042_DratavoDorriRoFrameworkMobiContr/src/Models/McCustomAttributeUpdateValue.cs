/*
 * Data contract for setting one custom attribute, built from a name and a value through its only
 * constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
	public class McCustomAttributeUpdateValue
	{
        
		public McCustomAttributeUpdateValue(string name, string value)
		{
			AttributeName = name;
			AttributeValue = value;
		}
        /// <summary>
        /// Both members are public fields rather than properties; DataMember applies to fields as
        /// well.
        /// </summary>
        [DataMember]
        public string AttributeName;
        [DataMember]
        public string AttributeValue;
	}
}
