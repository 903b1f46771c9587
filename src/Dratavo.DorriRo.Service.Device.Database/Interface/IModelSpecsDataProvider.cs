namespace Dratavo.DorriRo.Service.Device.Database.Interface
{
    /// <summary>
    /// Reads the hardware specifications the device database holds for a device model.
    /// </summary>
    public interface IModelSpecsDataProvider
    {
        /// <summary>
        /// Gets the specifications of the model as name and value pairs (empty when none are known).
        /// </summary>
        Task<IDictionary<string, string>> GetModelSpecsAsync(string manufacturer, string model, string osVersion, CancellationToken cancellationToken);
    }
}
