using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models
{
    /// <summary>
    ///     Represents a request to retrieve device emails within a specified timeframe.
    /// </summary>
    public record FindDeviceEmailHistoryRequest
    {
        /// <summary>
        ///     Gets or sets the profile id.
        /// </summary>
        public int ProfileId { get; set; }

        /// <summary>
        ///     Gets or sets the type of risk, <see cref="RiskType">RiskType</see>.
        /// </summary>
        public RiskType RiskType { get; set; }

        /// <summary>
        ///     Gets or sets the date/time emails should be sent at.
        /// </summary>
        public DateTime SentAt { get; set; }
    }
}
