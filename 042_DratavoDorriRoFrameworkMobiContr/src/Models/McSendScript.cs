/*
 * Script payload with type, ID, name, content, size, write time and reference ID.
 */
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    public class McSendScript
    {
        /// <summary>
        /// Bound to the $type key, not ScriptType; the wire field named ScriptType fills
        /// ScriptLanguageType instead, so keep these mappings apart when renaming.
        /// </summary>
        [DataMember(Name = "$type")]
        public string ScriptType { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public int FileSize { get; set; }

        [DataMember]
        public string LastWriteTime { get; set; }

        [DataMember]
        public string ReferenceId { get; set; }

        [DataMember(Name = "ScriptType")]
        public string ScriptLanguageType { get; set; }
    }
}
