#region using

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    /// Describes a package to generate. Connection IDs select the target management servers; the
    /// user field and the chat-agent flag are optional.
    /// </summary>
    public class PcgInfo
    {
        [Required]
        public string description { get; set; }

        [Required]
        public string os { get; set; }

        [Required]
        public string agentVersion { get; set; }

        /// <summary>
        /// Required only rejects null; an empty sequence still passes validation.
        /// </summary>
        [Required]
        public IEnumerable<int> mcConnectionIds { get; set; }

        [Required]
        public string publicAddresses { get; set; }

        public string user { get; set; }

        public bool IncludeChatAgent { get; set; }


        /// <summary>
        /// Wrap config needed only for V1 agent.
        /// Super agent doesnt make use of this.
        /// </summary>
        public uint? wrapVersion { get; set; }

    }
}
