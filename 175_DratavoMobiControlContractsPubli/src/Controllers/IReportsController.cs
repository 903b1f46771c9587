using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Email;
using Dratavo.MobiControl.Enums.Logs;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for reports
    /// </summary>
    [RoutePrefix("reports")]
    [Authorize]
    public interface IReportsController
    {
        /// <summary>
        /// Filter the device fields that the resulting report will contain using SQL query style express.
        /// e.g. GET api/reports/devices?_fields=(deviceName%20as%20Caption%2Cplatform%20from%20Device)%20where%20Id%20IN%20(select%20Device.Id%20from%20DeviceCache.Device%20where%20(LOWER(Device.Platform)%20=%20%27windowsNT351%27)) &_returnFormat=csv&groupPath=%5CSystem.All%5CDevice&includeSubgroups=true
        /// </summary>
        /// <param name="fields">The fields to be returned. Optional. Default is all the device fields.</param>
        /// <param name="format">The csv string of the report. Supported formats are csv and html. Optional. Default is csv.</param>
        /// <param name="groupPath">Restrict the report to devices in a specific group. Optional. Default is the root group.</param>
        /// <param name="filter">Filter the records included in the report. Optional. Default all records.</param>
        /// <param name="includeSubgroups">Whether or not to include records from subgroups. Optional. Default is false.</param>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned data.</param>
        /// <returns>Device report as a csv string.</returns>
        [HttpGet]
        [Route("devices")]
        HttpResponseMessage GetDeviceReports(string fields, string format = "csv", string groupPath = "", string filter = "", bool includeSubgroups = false, DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Send customized Device Details report to given email
        /// </summary>
        /// <param name="parameters">Input parameters to customize the email report</param>
        /// <returns>An asynchronous <see cref="Task"/> result</returns>
        [HttpPost]
        [Route("devices/actions/emailReport")]
        Task EmailDeviceReport([FromBody] EmailDeviceReportParameters parameters);

        /// <summary>
        /// Provides the specified device's agent log.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="agentLogType">The agent log type.</param>
        /// <returns>The specified device's agent log.</returns>
        [HttpGet]
        [Route("device/{deviceId}/agentLog")]
        HttpResponseMessage GetDeviceAgentLog([FromUri]string deviceId, [FromUri] AgentLogType agentLogType);
    }
}
