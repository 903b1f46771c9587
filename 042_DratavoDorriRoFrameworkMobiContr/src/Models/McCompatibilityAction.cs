/*
 * Data contracts for a device action request. McCompatibilityActionInfo names the desired action
 * and the target device ids, and holds an McCompatibilityActionState with the action's parameters.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McCompatibilityActionState
    {
        [DataMember]
        public int Action { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string ScriptType { get; set; }

        /// <summary>
        /// Two switches: whether messages are queued for offline devices, and whether script status
        /// is reported.
        /// </summary>
        [DataMember]
        public bool QueueMessagesOfflineDevices { get; set; }

        [DataMember]
        public bool ReportScriptStatus { get; set; }
    }

    [ExcludeFromCodeCoverage]
    [DataContract]
    public class McCompatibilityActionInfo
    {
        [DataMember]
        public string DesiredAction { get; set; }

        [DataMember]
        public IEnumerable<string> DeviceIds { get; set; }

        [DataMember]
        public McCompatibilityActionState ActionState { get; set; }
    }
}
