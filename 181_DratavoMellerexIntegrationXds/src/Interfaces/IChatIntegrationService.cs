namespace Dratavo.Mellerex.Integration.Xds.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.HelpDesk.Framework.Client.Mellerex.Models;
    using Dratavo.HelpDesk.Framework.Security;
    using Dratavo.Mellerex.ParticipantService.Model;
    using Dratavo.Mellerex.RoomService.Common.Contracts;

    /// <summary>
    /// An interface for the chat integration service.
    /// </summary>
    public interface IChatIntegrationService
    {
        /// <summary>
        /// Gets a room by ID.
        /// </summary>
        /// <param name="roomId">The room ID.</param>
        /// <returns>The room (or null).</returns>
        Task<Room> GetRoomAsync(Guid roomId);

        /// <summary>
        /// Gets a device's chat room if it already exists, or creates it otherwise.
        /// </summary>
        /// <param name="userPublicId">
        /// The user public ID, fot whom the rest is executed.
        /// This Parameter can be empty Guid when the request comes from DorriRo,
        /// when the agent/user has not pressed accept yet.
        /// </param>
        /// <param name="request">The request (external ID, name, device type).</param>
        /// <param name="deviceName">
        /// The name of the device for whom the room is fetched.
        /// If user profile is not found, then devices name is used as User's name.
        /// </param>
        /// <param name="checkCreatePermission">
        /// A function redirecting to the permission check implementation.
        /// </param>
        /// <returns>The room.</returns>
        Task<Room> GetOrCreateRoomAsync(
            Guid userPublicId,
             CreateRoomRequest request,
            string deviceName,
            Func<Task> checkCreatePermission);

        /// <summary>
        /// Adds a participant to room.
        /// </summary>
        /// <param name="userPublicId">
        /// The user public ID, fot whom the rest api is executed.
        /// This Parameter can be empty Guid when the request comes from DorriRo,
        /// when the agent/user has not pressed accept yet.
        /// </param>
        /// <param name="roomId">The room ID.</param>
        /// <param name="request">The parameters.</param>
        /// <param name="deviceName">The device name.</param>
        /// <param name="checkCreatePermission">
        /// A function redirecting to the permission check implementation.
        /// </param>
        /// <returns>The IActionResult.</returns>
        Task<ActionResult<AddDeviceToRoomResponse>> AddParticipantToRoomAsync(
            Guid userPublicId,
            Guid roomId,
            AddDeviceToRoomRequest request,
            string deviceName,
            Func<Task> checkCreatePermission);

        /// <summary>
        /// Sets up the MC license.
        /// </summary>
        /// <param name="licenseUpdateNotification">The license setting.</param>
        /// <returns>The task.</returns>
        Task ConfigureMcLicense(LicenseUpdateNotification licenseUpdateNotification);

        /// <summary>
        /// Gets participants by IDs.
        /// </summary>
        /// <param name="ids">The IDs.</param>
        /// <returns>The participant.</returns>
        Task<IEnumerable<MellerexParticipant>> GetParticipantsByIds(IEnumerable<Guid> ids);

        /// <summary>
        /// Retrieves a participant by ID.
        /// </summary>
        /// <param name="externalId">The participant external ID.</param>
        /// <returns>The participant.</returns>
        Task<MellerexParticipant> GetParticipantByExternalId(string externalId);

        /// <summary>
        /// Gets a participant id by an external Id
        /// </summary>
        Task<Guid?> GetParticipantIdByExternalId(string externalId);
    }
}
