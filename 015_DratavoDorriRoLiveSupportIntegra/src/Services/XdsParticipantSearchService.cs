/*
 * Searches chat participants across two sources, devices and XUsers, runs the selected searches
 * concurrently and concatenates their results. The participant type filter decides which sources
 * run. The device search authenticates with a help-desk token made from the identity in the
 * current HTTP context. Any failure it hits before returning is logged and turned into an empty
 * list, while a failure in the user search propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    internal class XdsParticipantSearchService : IExternalParticipantSearchService
    {
        /// <summary>
        /// Used only to read the current user when building the device-service token.
        /// </summary>
        private readonly IHttpContextAccessor _accessor;

        private readonly IDeviceService _deviceService;
        private readonly IParticipantService _participantService;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly ILogger<XdsParticipantSearchService> _logger;

        public XdsParticipantSearchService(
            IDeviceService deviceService,
            IParticipantService participantService,
            ILogger<XdsParticipantSearchService> logger,
            ITokenGenerator tokenGenerator,
            IHttpContextAccessor accessor)
        {
            _accessor = accessor;
            _deviceService = deviceService;
            _participantService = participantService;
            _tokenGenerator = tokenGenerator;
            _logger = logger;
        }

        public async Task<IEnumerable<CommonUserEntity>> SearchParticipants(
            string searchString,
            ParticipantType? participantType,
            int? take,
            int? skip,
            Guid? excludeUserId = null)
        {

            // A null type selects both sources. For example, `Device` selects only devices, and
            // any other value selects neither, which makes `WhenAll` finish at once with no
            // results.
            var includeDevices = !participantType.HasValue || participantType.Value == ParticipantType.Device;
            var includeXUsers = !participantType.HasValue || participantType.Value == ParticipantType.XUser;

            var jobs = new List<Task<IEnumerable<CommonUserEntity>>>();

            if (includeDevices)
            {
                // Paging and `excludeUserId` are not applied to devices; only the user search
                // receives them.
                jobs.Add(GetDevices(searchString));
            }

            if (includeXUsers)
            {
                jobs.Add(GetXUsers(searchString, take, skip, excludeUserId));
            }

            // `WhenAll` keeps the order in which the tasks were added, so device results come
            // before user results. An exception from the user task fails the whole search.
            return (await Task.WhenAll(jobs)).SelectMany(r => r);
        }

        private async Task<IEnumerable<CommonUserEntity>> GetXUsers(string searchString, int? take, int? skip, Guid? excludeUserId = null)
        {
            var users = await _participantService.SearchParticipants(
                searchString,
                ParticipantType.XUser,
                take,
                skip,
                excludeUserId);

            // Only the first tuple element is used; the second is ignored.
            return users.Item1.Select(r => r.ToUserEntityExtended());
        }

        private async Task<IEnumerable<CommonUserEntity>> GetDevices(
            string searchString
        )
        {
            try
            {
                // Runs inside the try, so a missing HTTP context or user ends in the catch below
                // and produces an empty list.
                var principal = _accessor.HttpContext.User;
                // The `as` cast passes null when the identity is not a `ClaimsIdentity`.
                var token = _tokenGenerator.GenerateHelpDeskToken(
                    principal.Identity as System.Security.Claims.ClaimsIdentity
                );

                // The token must be applied to the connection before `GetDevices`; that call then
                // runs with this user's help-desk token.
                _deviceService.Connection.ApplyToken(token);

                var result = await _deviceService.GetDevices(searchText: searchString);
                // `Select` is deferred, so this mapping runs when the caller enumerates the
                // results. Errors raised during that mapping are not caught by this catch.
                return result.Select(r => new DeviceUserEntity
                {
                    ExternalId = r.McDeviceId,
                    UserName = r.DeviceName,
                    IsAgentOnline = r.IsAgentOnline,
                    OsVersion = r.OSVersion,
                    Family = r.Family,
                    Kind = r.Kind,
                    McConnectionId = r.McConnectionId,
                    Path = r.Path
                });
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Get device error");
                // Returning empty rather than rethrowing lets the user results still reach the
                // caller when device lookup fails.
                return System.Array.Empty<CommonUserEntity>();
            }
        }
    }
}
