/*
 * Connects devices to chat rooms on behalf of a user, either by creating a one-to-one room between
 * the user and a device or by adding the device to an existing room. Each device is mapped to a
 * participant of type StandAloneDeviceUser. The device's current rooms decide the outcome: with no
 * rooms, the permission callback runs, then the device reconnect and the room operation start
 * together. If the device is already in a matching room, that room is reused. Otherwise a
 * ParticipantAlreadyInSessionException names the owner of the device's first room. Room creation
 * for one device is serialized by a lock keyed on that device's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Exceptions;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Models;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.Mellerex.Integration.Xds.Interfaces;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Settings;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    /// <summary>
    /// Implementation of IChatIntegrationService on top of the room and participant services
    /// </summary>
    public class ChatIntegrationService : IChatIntegrationService
    {
        private readonly IRoomService roomService;
        private readonly IParticipantService participantService;
        private readonly ILandanixServiceClient landanixServiceClient;
        /// <summary>
        /// Supplies the per-device locks that keep concurrent GetOrCreateRoomAsync calls for the
        /// same device from both creating a room.
        /// </summary>
        private readonly IAsyncGranularLock asyncLockManager;
        private readonly ILogger<ChatIntegrationService> logger;
        private readonly ISettingsDataProvider configurationProvider;
        private readonly IRoomSettingsService roomSettingsService;

        /// <summary>
        /// Number of seconds allowed for a device to join a room; it is converted to a TimeSpan
        /// before each create or add call.
        /// </summary>
        private readonly int deviceConnectTimeout;
        private const int DefaultDeviceConnectTimeout = 10;

        public ChatIntegrationService(
            IRoomService roomService,
            IParticipantService participantService,
            Dratavo.HelpDesk.Framework.Configuration.Database.Interface.ISettingsDataProvider settingsDataProvider,
            ILandanixServiceClient landanixServiceClient,
            IAsyncGranularLock asyncLockManager, ISettingsDataProvider chatSettingsDataProvider,
            ILogger<ChatIntegrationService> logger,
            IRoomSettingsService roomSettingsService)
        {
            this.roomService = roomService ?? throw new ArgumentNullException(nameof(roomService));
            this.participantService = participantService ?? throw new ArgumentNullException(nameof(participantService));
            this.landanixServiceClient = landanixServiceClient ?? throw new ArgumentNullException(nameof(landanixServiceClient));
            this.asyncLockManager = asyncLockManager ?? throw new ArgumentNullException(nameof(asyncLockManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            configurationProvider = chatSettingsDataProvider ?? throw new ArgumentNullException(nameof(chatSettingsDataProvider));
            this.roomSettingsService = roomSettingsService ?? throw new ArgumentNullException(nameof(roomSettingsService));

            // Only the first settings provider is read, and only here. A missing provider, a
            // missing setting or non-numeric data all fall back to DefaultDeviceConnectTimeout (10
            // seconds).
            if (!int.TryParse(settingsDataProvider?.Get("Mellerex.DeviceConnectTimeout")?.Data, out deviceConnectTimeout))
            {
                deviceConnectTimeout = DefaultDeviceConnectTimeout;
            }
        }

        public async Task<Room> GetRoomAsync(Guid roomId)
        {
            return await roomService.GetAsync(roomId);
        }

        public async Task<Room> GetOrCreateRoomAsync(
            Guid userPublicId,
            CreateRoomRequest request,
            string? deviceName,
            Func<Task> checkCreatePermission)
        {
            if (request == null)
            {
                throw new InvalidOperationException("Request not set");
            }

            // The original device id is kept because request.DeviceId is overwritten inside the
            // lock, and the finally block must delete the lock under the same key it was created
            // with.
            var deviceId = request.DeviceId!;
            // If the caller has no participant id, the later mellerexUserId!.Value throws
            // InvalidOperationException, but only on the path that creates a room.
            var mellerexUserId = await participantService.GetParticipantIdByExternalId(userPublicId.ToString());

            try
            {
                return await asyncLockManager.GetOrCreateLock(request.DeviceId!).LockAsync(async () =>
                {
                    var mcDeviceId = request.DeviceId!;
                    var deviceUserId = await GetOrCreateChatUserForDevice(mcDeviceId, deviceName);
                    // From here on, the request carries the device's participant id rather than
                    // its external id, so CreateRoom and the thrown exception see the participant
                    // id.
                    request.DeviceId = deviceUserId.ToString();

                    var existingDeviceSessions = (await GetSessionByParticipant(deviceUserId))
                        .ToList();
                    if (existingDeviceSessions.Count == 0)
                    {
                        // The permission check runs only when a new room is about to be created;
                        // reusing an existing room skips it.
                        await checkCreatePermission.Invoke();
                        // The reconnect and the room creation run in parallel, so the device can
                        // come back online while the room waits up to the join timeout for it.
                        var reconnectTask = ReconnectDeviceToChatService(mcDeviceId);
                        var waitJoinTimeout = TimeSpan.FromSeconds(deviceConnectTimeout);
                        var createRoomTask = CreateRoom(mellerexUserId!.Value, deviceUserId, request, waitJoinTimeout);
                        try
                        {
                            await Task.WhenAll(reconnectTask, createRoomTask);
                            return await createRoomTask;
                        }
                        catch (Exception)
                        {
                            // If room creation did not fault, its result wins and the reconnect
                            // failure is dropped.
                            if (!createRoomTask.IsFaulted)
                            {
                                return await createRoomTask;
                            }

                            // A DeviceMissingException from the reconnect is raised in preference
                            // to the room error, because it explains why the device never joined.
                            var deviceMissingException = reconnectTask.Exception?.InnerException as DeviceMissingException;
                            if (deviceMissingException is not null)
                            {
                                throw deviceMissingException;
                            }

                            if (createRoomTask.Exception != null)
                            {
                                // The inner exception is thrown so callers get the original
                                // exception type rather than an AggregateException.
                                throw createRoomTask.Exception.InnerException!;
                            }
                            throw;
                        }
                    }


                    // An existing one-to-one room that already holds this user is returned as is.
                    // For example, a second call by the same user for the same device lands here.
                    var existingRoom = existingDeviceSessions.FirstOrDefault(r => r.RoomType == RoomType.OneToOne &&
                                                                     r.Participants.Any(p => p.UserId ==
                                                                                              mellerexUserId));
                    if (existingRoom != null)
                    {
                        return existingRoom;
                    }

                    var firstDeviceSession = existingDeviceSessions.First();
                    var participants = await GetParticipantsByIds(firstDeviceSession.Participants
                        .Where(p => p.UserId != deviceUserId).Select(
                            p => p.UserId));
                    // OrderBy on a bool puts false before true, so participants other than the
                    // caller are tried first. With a room of A (caller, User) and B (User), the
                    // owner is B. First throws if no participant has type User.
                    var ownerId = participants.OrderBy(x => x.Id == mellerexUserId)
                        .First(p => p.Type == ParticipantType.User).Id;
                    throw new ParticipantAlreadyInSessionException(ownerId, request.DeviceId);
                });
            }
            finally
            {
                // The lock is deleted even when the body throws, so a failed attempt does not
                // leave a lock behind for this device.
                asyncLockManager.Delete(deviceId);
            }
        }

        public async Task<ActionResult<AddDeviceToRoomResponse>> AddParticipantToRoomAsync(Guid userPublicId,
            Guid roomId, AddDeviceToRoomRequest request, string? deviceName, Func<Task> checkCreatePermission)
        {
            var room = await roomService.GetAsync(roomId);
            var response = new AddDeviceToRoomResponse();
            // An unknown room gives 400 with a default response body.
            if (room == null)
            {
                return new ObjectResult(response)
                {
                    StatusCode = 400
                };
            }

            var cloudSettings = await roomSettingsService.GetSettings(CancellationToken.None);
            // The check is greater-than-or-equal, so with a limit of 4 a room that already has 4
            // participants is refused with 403 and IsParticipantLimitReached set.
            if (room.Participants.Count >= cloudSettings.ParticipantLimitPerRoom) //if room participant list is full for the session
            {
                response.IsParticipantLimitReached = true;
                return new ObjectResult(response)
                {
                    StatusCode = 403
                };
            }

            var waitJoinTimeout = TimeSpan.FromSeconds(deviceConnectTimeout);
            var deviceUserId = await GetOrCreateChatUserForDevice(request.DeviceId, deviceName);
            var deviceSessions = (await GetSessionByParticipant(deviceUserId)).ToList();
            // ParticipantId is set before any branch, so every later response, including the 400
            // path in the catch, reports the device's participant id.
            response.ParticipantId = deviceUserId;
            if (deviceSessions.Count == 0)
            {
                await checkCreatePermission.Invoke();
                var reconnectTask = ReconnectDeviceToChatService(request.DeviceId);
                var addParticipantRoomTask =
                    roomService.AddParticipantWithTimeout(roomId, new RoomParticipant { UserId = deviceUserId }, waitJoinTimeout);
                try
                {
                    await Task.WhenAll(reconnectTask, addParticipantRoomTask);
                    response.Success = true;
                    return new ObjectResult(response)
                    {
                        StatusCode = 200
                    };
                }
                catch (Exception)
                {
                    // If adding the participant did not fault, the failure came from the
                    // reconnect; the result is 400 with Success left at its default.
                    if (!addParticipantRoomTask.IsFaulted)
                    {
                        return new ObjectResult(response)
                        {
                            StatusCode = 400
                        };
                    }

                    var deviceMissingException = reconnectTask.Exception?.InnerException as DeviceMissingException;
                    if (deviceMissingException is not null)
                    {
                        throw deviceMissingException;
                    }

                    if (addParticipantRoomTask.Exception != null)
                    {
                        throw addParticipantRoomTask.Exception.InnerException!;
                    }
                    throw;
                }
            }
            else
            {
                // If the device is already in this room, the response is returned as the
                // ActionResult value without a status override.
                if (deviceSessions.Any(r => r.Id == roomId))
                {
                    return response;
                }

                var firstDeviceSession = deviceSessions.First();
                var participants = await GetParticipantsByIds(firstDeviceSession.Participants
                    .Where(p => p.UserId != deviceUserId).Select(
                        p => p.UserId));
                // Owner selection here matches the caller by ExternalId, not by Id as in
                // GetOrCreateRoomAsync, but the ordering works the same way: the caller sorts
                // last.
                var ownerId = participants.OrderBy(x => x.ExternalId == userPublicId.ToString())
                    .First(p => p.Type == ParticipantType.User).Id;
                // ChatSessionType tells the caller what kind of room is holding the device.
                throw new ParticipantAlreadyInSessionException(ownerId, request.DeviceId)
                {
                    ChatSessionType = firstDeviceSession.RoomType
                };
            }
        }

        private async Task<IEnumerable<Room>> GetSessionByParticipant(Guid participantId)
        {
            return await roomService.GetByParticipantAsync(participantId);
        }

        private async Task<Guid> GetOrCreateChatUserForDevice(string externalId, string? deviceName)
        {
            // The cast to UserEntity throws InvalidCastException if the participant service
            // returns another type.
            return ((UserEntity)await participantService.GetOrCreateParticipantIdByExternalId(
                externalId,
                deviceName,
                ParticipantType.StandAloneDeviceUser)).UserId;
        }

        private async Task<Room> CreateRoom(Guid userId, Guid deviceParticipantId, CreateRoomRequest? request,
            TimeSpan? waitJoinTimeout = null)
        {
            if (request == null)
            {
                throw new InvalidOperationException("Attempted to create room without passing proper value");
            }
            // Every room built here is one-to-one, owned by the user, and starts with exactly two
            // participants: the user and the device.
            var room = new Room
            {
                Name = request.RoomName,
                OwnerId = userId,
                RoomType = RoomType.OneToOne,
                Participants = [
                    new RoomParticipant { UserId = userId },
                    new RoomParticipant { UserId = deviceParticipantId }
                ]
            };

            // A null waitJoinTimeout is passed through to the room service unchanged.
            return await roomService.CreateAsync(room, waitJoinTimeout);
        }

        public async Task<MellerexParticipant?> GetParticipantByExternalId(string externalId)
        {
            return await participantService.GetByExternalId(externalId);
        }

        public async Task<Guid?> GetParticipantIdByExternalId(string externalId)
        {
            return await participantService.GetParticipantIdByExternalId(externalId);
        }

        public async Task<IEnumerable<MellerexParticipant>> GetParticipantsByIds(IEnumerable<Guid> ids)
        {
            return await participantService.GetByIds(ids);
        }

        public async Task ConfigureMcLicense(LicenseUpdateNotification? licenseDetails)
        {
            if (licenseDetails == null)
            {
                // A null notification is ignored without any change to the stored license details.
                return;
            }

            try
            {
                // Guid.Parse throws on a null or malformed installation id; that error is logged
                // below and rethrown.
                await configurationProvider.SetMcLicenseDetails(new McLicenseDetails
                {
                    McRegistrationCode = licenseDetails.McRegCode,
                    McInstallationId = Guid.Parse(licenseDetails.McInstallationId)
                });
            }
            catch (Exception e)
            {
                logger.LogError(e,"Error when configuring MobiControl license");
                throw;
            }
        }

        private async Task ReconnectDeviceToChatService(string mcDeviceId)
        {
            try
            {
                // This task is awaited alongside the room operation by both public callers.
                await landanixServiceClient.ReconnectDeviceToChatService(mcDeviceId);
            }
            catch (InvalidOperationException e)
            {
                // Only InvalidOperationException and its subclasses are logged and swallowed here.
                // Any other exception faults the returned task, which the callers inspect for
                // DeviceMissingException.
                logger.LogError(e, "Failed to send message to reconnect device to chat service");
            }
        }
    }
}
