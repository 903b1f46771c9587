using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models
{
    /// <summary>
    /// Used to refresh <see cref="WorkbenchDataWeb" />
    /// </summary>
    public record WorkbenchDataWeb
    {
        /// <summary>
        /// Devices and if any null value naturally none is acceptable
        /// </summary>
        public required IReadOnlyCollection<ExternalDeviceModelWeb> Devices { get; set; }

        /// <summary>
        /// Activities and if any null value naturally none is acceptable
        /// </summary>
        public required IReadOnlyCollection<ExternalActivityWeb> Activities { get; set; }
    }
}
