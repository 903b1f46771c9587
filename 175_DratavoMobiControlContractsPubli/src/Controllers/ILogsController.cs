using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.DataRetrieval;
using Dratavo.MobiControl.Contracts.PublicApi.Logs;
using System;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for device logs
    /// </summary>
    [RoutePrefix("logs")]
    [Authorize]
    public interface ILogsController
    {
        /// <summary>
        /// Provides the available device log event types.
        /// </summary>
        /// <returns>The available device log event types.</returns>
        [HttpGet]
        [Route("events")]
        IEnumerable<LogEventDescriptor> GetAllEventDescriptors();

        /// <summary>
        /// Provides the count of log entries per log event type for the specified device between the specified date range.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="startDate">The start date of the period for the log entry count.</param>
        /// <param name="endDate">The end date of the period for the log entry count</param>
        /// <returns>the count of log entries per log event type for the specified device between the specified date range.</returns>
        [HttpGet]
        [Route("summary/device/{deviceId}")]
        IEnumerable<LogEntryCount> GetLogsSummaryByDevice([FromUri] string deviceId, [FromUri] DateTime startDate, [FromUri] DateTime endDate);

        /// <summary>
        /// Provides the log entries for the specified device for the period between the specified dates for the specified logs severities and event types in the requested pagination/ordering
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="startDate">The start date of the period for the log entries.</param>
        /// <param name="endDate">The end date of the period for the log entries.</param>
        /// <param name="logSeverities">The log severities for the event for which to return the log entries.</param>
        /// <param name="logSources">The log event types for which to return the log entries.</param>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned data.</param>
        /// <returns>The log entries for the log severities and event types specified and within the specified search period and in the specified result pagination/ordering.</returns>
        [HttpGet]
        [Route("device/{deviceId}")]
        IEnumerable<LogEntry> GetLogsByDevice([FromUri] string deviceId, [FromUri] DateTime startDate, [FromUri] DateTime endDate, [FromUri] IEnumerable<LogSeverity> logSeverities, [FromUri] IEnumerable<LogSource> logSources, [FromUri] DataRetrievalOptions dataRetrievalOptions = null);

        /// <summary>
        /// Provides information about the available agent log types for the specified device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>The information about the available agent log types for the specified device.</returns>
        [HttpGet]
        [Route("device/{deviceId}/availableAgentLogTypes")]
        AvailableAgentLogTypes GetAvailableAgentLogTypes([FromUri] string deviceId);

        /// <summary>
        /// Provides the count of log entries per log event type for the specified device group and sub groups path between the specified date range.
        /// </summary>
        /// <param name="path">The path to the group for which to return the logs count summary.</param>
        /// <param name="startDate">The start date of the period for the log entry count.</param>
        /// <param name="endDate">The end date of the period for the log entry count</param>
        /// <returns>the count of log entries per log event type for the specified device group and sub groups path between the specified date range.</returns>
        [HttpGet]
        [Route("summary/group/{path}")]
        IEnumerable<LogEntryCount> GetLogsSummaryByGroup([FromUri] string path, [FromUri] DateTime startDate, [FromUri] DateTime endDate);

        /// <summary>
        /// Provides the log entries for the specified device group and sub groups path for the period between the specified dates for the specified logs severities and event types in the requested pagination/ordering
        /// </summary>
        /// <param name="path">The path to the group for which to return the logs.</param>
        /// <param name="startDate">The start date of the period for the log entries.</param>
        /// <param name="endDate">The end date of the period for the log entries.</param>
        /// <param name="logSeverities">The log severities for the event for which to return the log entries.</param>
        /// <param name="logSources">The log event types for which to return the log entries.</param>
        /// <param name="dataRetrievalOptions">Optional parameters to control the pagination and/or ordering of returned data.</param>
        /// <returns>The log entries for the log severities and event types specified and within the specified search period and in the specified result pagination/ordering.</returns>
        [HttpGet]
        [Route("group/{path}")]
        IEnumerable<LogEntry> GetLogsByGroup([FromUri] string path, [FromUri] DateTime startDate, [FromUri] DateTime endDate, [FromUri] IEnumerable<LogSeverity> logSeverities, [FromUri] IEnumerable<LogSource> logSources, [FromUri] DataRetrievalOptions dataRetrievalOptions = null);
    }
}
