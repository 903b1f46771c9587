using System.Collections.Generic;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Schema;
using Dratavo.MobiControl.Enums;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents an interface for the Device Kind Schema Controller.
    /// </summary>
    [RoutePrefix("deviceschema")]
    [Authorize]
    public interface IDeviceKindSchemaController
    {
        /// <summary>
        /// Gets all supported Device Kind schema without configurations.
        /// </summary>
        [HttpGet]
        [Route("")]
        IEnumerable<DeviceKindActionSchema> GetAllDeviceKindActionSchemata();

        /// <summary>
        /// Gets only the specified Device Kind schema without configurations.
        /// </summary>
        /// <param name="deviceKind">Device Kind.</param>
        [HttpGet]
        [Route("{deviceKind}")]
        DeviceKindActionSchema GetDeviceKindActionSchema(DeviceKind deviceKind);

        /// <summary>
        /// Gets the Device Kind schemas including their configurations.
        /// </summary>
        /// <param name="deviceKind">Device Kind.</param>
        /// <param name="advancedOnly">Whether to exclude configurations that are marked as simple.</param>
        [HttpGet]
        [Route("{deviceKind}/configurations")]
        IEnumerable<DeviceConfigurationSchema> GetConfigurationsForKind(DeviceKind deviceKind, [FromUri] bool advancedOnly = false);
    }
}
