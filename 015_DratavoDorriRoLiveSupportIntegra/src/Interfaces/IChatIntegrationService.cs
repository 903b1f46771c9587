/*
 * Contract for chat integration: getting or creating rooms, adding a device participant to a room,
 * finding participants by IDs or by external ID, and applying a license update notification. The
 * create and add calls take a device name and a caller-supplied callback for the create permission
 * check.
 */
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces
{
    public interface IChatIntegrationService
    {
        Task<Room> GetRoomAsync(Guid roomId);

        Task<Room> GetOrCreateRoomAsync(Guid userPublicId, CreateRoomRequest request, string deviceName, Func<Task> checkCreatePermission);

        /// <summary>
        /// Returns an ActionResult, so an implementation can hand back an HTTP result directly as
        /// well as a response body.
        /// </summary>
        Task<ActionResult<AddDeviceToRoomResponse>> AddParticipantToRoomAsync(Guid userPublicId, Guid roomId, AddDeviceToRoomRequest request, string deviceName, Func<Task> checkCreatePermission);

        Task<IEnumerable<MellerexParticipant>> GetParticipantsByIds(IEnumerable<Guid> ids);

        Task ConfigureMcLicense(LicenseUpdateNotification licenseUpdateNotification);

        Task<MellerexParticipant> GetParticipantByExternalId(string externalId);

        Task<Guid?> GetParticipantIdByExternalId(string externalId);
    }
}
