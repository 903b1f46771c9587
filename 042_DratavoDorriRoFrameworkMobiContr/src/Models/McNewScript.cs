/*
 * Script with name, integer ID, type and content; ScriptType keeps its own wire name, unlike in
 * McSendScript.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McNewScript
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string ScriptType { get; set; }

        [DataMember]
        public string Content { get; set; }
    }
}
