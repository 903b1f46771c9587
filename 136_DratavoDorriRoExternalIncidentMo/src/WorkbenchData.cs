using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents workbench data and contains device models and activities associated with a workbench.
    /// </summary>
    public sealed record WorkbenchData
    {
        /// <summary>
        /// Gets the collection of device models.
        /// </summary>
        public required IReadOnlyCollection<ExternalDeviceModel> DeviceModels { get; set; }

        /// <summary>
        /// Gets the collection of activities.
        /// </summary>
        public required IReadOnlyCollection<ActivityEntity> ActivityEntities { get; set; }
    }
}
