/*
 * Searches two participant sources, devices from the device service and users from the participant
 * service, and merges the results into one sequence of common user entities. The participant type
 * filter chooses which sources run, and a null type runs both at once. The device search
 * authenticates with a token built from the current HTTP request's user and turns any error into
 * an empty result. Paging and the excluded user id apply only to the user search.
 */
using System.Security.Claims;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.Mellerex.ParticipantService.Utils;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    internal class XdsParticipantSearchService : IExternalParticipantSearchService
    {
        private readonly IDeviceService _deviceService;
        private readonly IParticipantService _participantService;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly ILogger<XdsParticipantSearchService> _logger;
        private IHttpContextAccessor _accessor;

        public XdsParticipantSearchService(IDeviceService deviceService,
            IParticipantService participantService,
            ILogger<XdsParticipantSearchService> logger,
            ITokenGenerator tokenGenerator, IHttpContextAccessor accessor)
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
            // A null participantType selects both sources. Mc runs only the device search and
            // MellerexUser only the user search. Any other value runs neither, so WhenAll gets an
            // empty list and the result is empty.
            var getMc = participantType == null || participantType == ParticipantType.Mc;
            var getMellerexUsers = participantType == null || participantType == ParticipantType.MellerexUser;
            var tasks = new List<Task<IEnumerable<CommonUserEntity>>>();

            if (getMc)
            {
                tasks.Add(SearchMcUsers(searchString));
            }

            if (getMellerexUsers)
            {
                tasks.Add(SearchMellerexUsers(searchString, take, skip, excludeUserId));
            }

            // When both searches are requested, they run concurrently and devices come first in
            // the merged output. Take and skip limit only the user part, so the merged count can
            // be larger than take.
            var results = await Task.WhenAll(tasks);
            return results.SelectMany(r => r);
        }

        private async Task<IEnumerable<CommonUserEntity>> SearchMellerexUsers(
            string searchString,
            int? take,
            int? skip,
            Guid? excludeUserId = null)
        {
            var result = await _participantService.SearchParticipants(searchString, ParticipantType.MellerexUser, take, skip, excludeUserId);
            return result.participants.Select(r => r.ToUserEntityExtended());
        }

        private async Task<IEnumerable<CommonUserEntity>> SearchMcUsers(string searchString)
        {
            try
            {
                // The token must be applied to the device service connection before GetDevices is
                // called. With no current request, reading User fails inside the try and the
                // search yields nothing.
                var user = _accessor.HttpContext.User;
                var token = _tokenGenerator.GenerateHelpDeskToken(user.Identity as ClaimsIdentity);
                _deviceService.Connection.ApplyToken(token);

                var devices = await _deviceService.GetDevices(searchKeyword: searchString);
                return devices.Select(r => new DeviceUserEntity()
                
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
            catch (Exception ex)
            {
                // Logging the error and returning an empty array lets a device failure still leave
                // the user search's results in the merged output.
                _logger.LogError(ex, "Get device error");
                return Array.Empty<CommonUserEntity>();
            }
        }
    }
}
