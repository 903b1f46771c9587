/*
 * Exposes two snapshot endpoints under "snapshots", both guarded by the class-level authorization,
 * license and ticket-context filters. GetDeviceSnapshot checks ticket access via the x-ticketId
 * header before loading an activity. CreateDeviceSnapshot checks a per-device MC permission first.
 * It then reads the format and time-zone headers into display options on the snapshot provider,
 * and only after that asks the provider to build the snapshot. The two header helpers turn bad
 * header values into InvalidInputException rather than falling back to defaults.
 */
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;
using Dratavo.DorriRo.Service.Ticket.RestApi.Filters;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Controllers
{
    /// <summary>
    ///     API wrapper controller that provides various device snapshot handling functionality.
    /// </summary>
    [Route("snapshots")]
    [Authorize]
    [ServiceFilter(typeof(TicketContextFilter))]
    [LicenseAuthorize]
    [ConditionalApiExplorerSettings]
    [Authorize(Policy = "DefaultOrAssumeRcRole")]
    public class SnapshotController : ApiControllerBase
    {
        private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(SnapshotController));
        private readonly IXSightTicketService m_dorriRoTicketService;
        private readonly IMCPermissionService m_mcPermissionService;
        private readonly ITicketsAuthorizationService m_ticketsAuthorizationService;

        private ISnapshotProvider SnapshotProvider { get; }
        private IConfigurationProvider ConfigurationProvider { get; }

        public SnapshotController(IXSightTicketService dorriRoTicketService, ISnapshotProvider snapshotProvider, IConfigurationProvider configurationProvider,
                                  ITicketsAuthorizationService ticketsAuthorization,
                                  IMCPermissionService mCPermissionService)
        {
            m_dorriRoTicketService = dorriRoTicketService;
            SnapshotProvider = snapshotProvider;
            ConfigurationProvider = configurationProvider;
            m_ticketsAuthorizationService = ticketsAuthorization;
            m_mcPermissionService = mCPermissionService;
        }

        /// <summary>
        /// Both header readers run here, so an invalid format or offset header throws from this
        /// call. The options are stored on the provider rather than passed as arguments, so this
        /// must run before SnapshotProvider.CreateDeviceSnapshot.
        /// </summary>
        private void SetDisplayOptions()
        {
            SnapshotProvider.DisplayOptions = new SnapshotDisplayOptions
            {
                SnapshotFormat = GetSnapshotFormatHeader(),
                TimeZoneOffset = GetTimeZoneOffsetHeader()
            };
        }

        /// <summary>
        /// Fetches activity data for Specific Id
        /// </summary>
        [HttpGet]
        [Route("{id:int}")]
        public async Task<ActionResult<ActivityEntity>> GetDeviceSnapshot(int id, [FromHeader(Name = "x-ticketId")] int ticketId)
        {
            s_log.TraceBegin();

            s_log.Debug("Fetching activity");
            // Access is checked against the ticket before any lookup, so a denied caller gets 403
            // whether or not the activity exists.
            if (!await m_ticketsAuthorizationService.ViewIncidentOrIsReporter(ticketId))
            {
                return Forbid();
            }

            // The service returns a collection for the ticket and activity id pair. Only its first
            // element is used, and an empty result becomes null and then 404.
            var activity = (await m_dorriRoTicketService.GetActivity(ticketId, id)).FirstOrDefault();

            if (activity is null)
            {
                s_log.Error("Requested activity not found");
                return NotFound();
            }

            s_log.TraceEnd();
            return activity!;
        }

        /// <summary>
        ///     Create a device snapshot.
        /// </summary>
        /// <param name="deviceModel">The MC device.</param>
        /// <param name="mcTokens">Tokens to use for permissions with MC</param>
        [HttpPost]
        [Route("")]
        [HttpHeader(Name = "hd-mc-tokens", Required = false)]
        public async Task<ActionResult<SnapshotModel>> CreateDeviceSnapshot([FromBody] Service.Contracts.Device.DeviceModel deviceModel,
            [ModelBinder(typeof(Dratavo.DorriRo.Framework.RestApi.ModelBinders.FromHeaderJsonModelBinder), Name = "hd-mc-tokens")] Dictionary<string, string> mcTokens)
        {
            s_log.TraceBegin();

            // The permission name depends on the MC version. McVersion is parsed by the Version
            // constructor, so a null or malformed version string throws before any permission
            // check.
            var permissionName = m_mcPermissionService.GetPermissionName("RemoteControlViewSystemInfo", new Version(deviceModel.McVersion!));
            var assumeRoleTokenId = Context.GetXDeviceIdHeaderOrQueryValue();
            // A missing connection id is passed as 0. The assume-role token read above is reused
            // for the snapshot call below.
            if (!await m_mcPermissionService.HasPermissionToDevice(permissionName, deviceModel.McConnectionId ?? 0, deviceModel.McDeviceId, assumeRoleTokenId))
            {
                return Forbid();
            }

            // Display options are read only after the permission check passes, so a forbidden
            // request never reaches header validation.
            SetDisplayOptions();
            var snapShot = await SnapshotProvider.CreateDeviceSnapshot(deviceModel, mcTokens, assumeRoleTokenId);

            s_log.TraceEnd();
            return snapShot;
        }

        /// <summary>
        /// Only the first value of the header is examined, and an absent header yields Jpeg. A
        /// numeric string such as "1" is cast directly, even if no member has that value. Any other
        /// string goes to a case-sensitive name parse, and anything neither route accepts throws.
        /// </summary>
        private SnapshotFormat GetSnapshotFormatHeader()
        {
            if (Request.Headers.TryGetValues("hd-snapshot-format", out IEnumerable<string>? headerValues))
            {
                string value = headerValues.FirstOrDefault()!;
                if (int.TryParse(value, out int intValue))
                {
                    return (SnapshotFormat)intValue;
                }

                if (Enum.TryParse(value, out SnapshotFormat enumValue))
                {
                    return enumValue;
                }

                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, "Invalid value supplied in {0} header.", "hd-snapshot-format"));
            }

            return SnapshotFormat.Jpeg;
        }

        /// <summary>
        /// The header must be a whole number, for example "-60", and only its first value is read.
        /// A value like "5.5" throws, while an absent header gives 0.
        /// </summary>
        private int GetTimeZoneOffsetHeader()
        {
            if (Request.Headers.TryGetValues("hd-timezone-offset", out IEnumerable<string>? headerValues))
            {
                if (int.TryParse(headerValues.FirstOrDefault(), out int value))
                {
                    return value;
                }

                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, "Invalid value supplied in {0} header.", "hd-timezone-offset"));
            }

            return 0;
        }

    }
}
