using System;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// A host of the product as registered in the host table: where its system service listens
    /// and when it was last seen.
    /// </summary>
    public class HostModel
    {
        public int HostId { get; set; }

        public Guid HostPublicId { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public int CommPort { get; set; }

        /// <summary>
        /// The path the services hang under, without the service's own end point.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The scheme, such as "https".
        /// </summary>
        public string Transport { get; set; }

        public DateTime? LastStartupDate { get; set; }

        public DateTime? LastPingDate { get; set; }

        /// <summary>
        /// Set by HostModelExtensions.CalculateHostExpiry from the last ping.
        /// </summary>
        public DateTime? ActiveUntilDate { get; set; }

        public HostStatus Status { get; set; }

        /// <summary>
        /// True for the host this process runs on.
        /// </summary>
        public bool IsCurrent { get; set; }

        public bool OverrideValraNixUrl { get; set; }

        /// <summary>
        /// A started host counts as active until its last ping expires.
        /// </summary>
        public bool IsActive => Status == HostStatus.Started && ActiveUntilDate > DateTime.UtcNow;

        /// <summary>
        /// For example https, node1, 443 and /dorriro give "https://node1/dorriro".
        /// </summary>
        public string Url => new UriBuilder(Transport, Host, Port, Path).Uri.AbsoluteUri;
    }
}
