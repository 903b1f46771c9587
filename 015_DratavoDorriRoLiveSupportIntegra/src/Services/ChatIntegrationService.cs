/*
 * Coordinates live-support rooms between a user and a device. It resolves or creates participant
 * records from external ids and checks which rooms the device is already in. It then either
 * creates a two-person chat room, adds the device to an existing room, or reports that the device
 * is busy in another session. On the paths that bring in a free device, a reconnect request to the
 * device service runs alongside the room operation, and afterwards the code picks which failure,
 * if any, to surface. Room creation is serialized per device id through a granular async lock that
 * is removed after each call.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Exceptions;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.Share;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Settings;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services;

/// <summary>
/// Provides the implementation of mechanisms exposed by Chat Integration Service.
/// </summary>
[SuppressMessage("Usage", "S107", Justification = "Constructor is needed to be exceeded 7 input parameters")]
public class ChatIntegrationService : IChatIntegrationService
{
    /// <summary>
    /// Fallback in seconds, used when the configured timeout setting is absent or not an integer.
    /// </summary>
    private const int DefaultDeviceConnectTimeout = 10;

    private readonly IRoomService                          _roomService;
    private readonly IParticipantService                   _participantService;
    private readonly ILandanixServiceClient                     _landanixServiceClient;
    private readonly IAsyncGranularLock                    _asyncLockManager;
    private readonly ILogger<ChatIntegrationService>       _logger;
    /// <summary>
    /// Declared nullable, but the constructor rejects null, so it is always set on a constructed
    /// instance; the null-forgiving use in ConfigureMcLicense relies on that.
    /// </summary>
    private readonly Share.Settings.ISettingsDataProvider? _settingsDataProvider;
    private readonly IRoomSettingsService                  _roomSettingsService;
    /// <summary>
    /// Seconds the room service waits for a joining device. It is read once at construction, so a
    /// changed setting only applies to new instances.
    /// </summary>
    private readonly int                                   _deviceConnectTimeout;

    /// <summary>
    /// Creates a new instance of Chat Integration Service Mechanism
    /// </summary>
    public ChatIntegrationService(IRoomService                                 roomService,
                                  IParticipantService                          participantService,
                                  Framework.Configuration.Database.Interface.ISettingsDataProvider settingsDataProvider,
                                  ILandanixServiceClient                            landanixServiceClient,
                                  IAsyncGranularLock                           asyncLockManager,
                                  Share.Settings.ISettingsDataProvider         chatSettingsDataProvider,
                                  ILogger<ChatIntegrationService>              logger,
                                  IRoomSettingsService                         roomSettingsService)
    {
        // Each stored dependency throws ArgumentNullException when null; the database settings
        // provider is not checked and is not kept after construction.
        _roomService          = roomService ?? throw new ArgumentNullException(nameof(roomService));
        _participantService   = participantService ?? throw new ArgumentNullException(nameof(participantService));
        _landanixServiceClient     = landanixServiceClient ?? throw new ArgumentNullException(nameof(landanixServiceClient));
        _logger               = logger ?? throw new ArgumentNullException(nameof(logger));
        _asyncLockManager     = asyncLockManager ?? throw new ArgumentNullException(nameof(asyncLockManager));
        _settingsDataProvider = chatSettingsDataProvider ?? throw new ArgumentNullException(nameof(chatSettingsDataProvider));
        _roomSettingsService  = roomSettingsService ?? throw new ArgumentNullException(nameof(roomSettingsService));

        // A null provider, a missing setting or null Data all make TryParse fail, and so does text
        // like "abc". For example "15" gives 15 seconds and "abc" gives 10.
        if (!int.TryParse(settingsDataProvider?.Get("Mellerex.DeviceConnectTimeout")?.Data, out _deviceConnectTimeout))
        {
            // Needed because a failed TryParse leaves the out value at 0, not at the default.
            _deviceConnectTimeout = DefaultDeviceConnectTimeout;
        }
    }

    /// <summary>
    /// Yields null when the room service finds no room for the id.
    /// </summary>
    public async Task<Room?> GetRoomAsync(Guid roomId)
    {
        return await _roomService.GetAsync(roomId);
    }

    /// <inheritdoc/>
    /// <exception cref="ParticipantAlreadyInSessionException">Thrown when device is already in session.</exception>
    public async Task<Room> GetOrCreateRoomAsync(Guid userPublicId, CreateRoomRequest request, string deviceName, Func<Task> checkCreatePermission)
    {
        // Checked before any lookup or lock is taken, so a null request touches no state.
        if (request == null)
        {
            throw new InvalidOperationException("Request not set");
        }

        // Captured before the lock body overwrites request.DeviceId with the participant guid, so
        // the finally block deletes the same key the lock was created under.
        var deviceId = request.DeviceId;
        // Resolved outside the lock; it is null when no participant exists for the user's public
        // id.
        var mellerexUserId = await _participantService.GetParticipantIdByExternalId(userPublicId.ToString());
        try
        {
            // Keyed by the external device id, so concurrent requests for the same device run one
            // at a time while different devices proceed in parallel.
            return await _asyncLockManager.GetOrCreateLock(request.DeviceId)
                                          .LockAsync(async () =>
                                          {
                                              var externalDeviceId = request.DeviceId;
                                              var deviceUserId = await GetOrCreateParticipantIdByExternalId(externalDeviceId, deviceName);
                                              // Mutates the caller's request: from here DeviceId
                                              // holds the device participant guid as a string,
                                              // which is what room creation receives and what the
                                              // busy-device exception reports.
                                              request.DeviceId = deviceUserId.ToString();
                                              var userDeviceRooms = (await GetRoomsByParticipant(deviceUserId)).ToList();
                                              // A device with no rooms is free, so a new room is
                                              // created for it.
                                              if (!userDeviceRooms.Any())
                                              {
                                                  // Permission is checked only when a room would be
                                                  // created; if it throws, neither the reconnect nor
                                                  // the creation is started.
                                                  await checkCreatePermission();

                                                  // Started without awaiting so the reconnect and the
                                                  // room creation run at the same time.
                                                  // ReconnectDevice logs and absorbs
                                                  // InvalidOperationException, so only other exception
                                                  // types fault this task.
                                                  var disconnectDevicesTask = ReconnectDevice(externalDeviceId);

                                                  // Experimentally, some early connectors acted badly with timeout around 5-8 seconds. Therefore, it was decided to increase the timeout to 10 seconds.
                                                  var waitJoinTimeout = TimeSpan.FromSeconds(_deviceConnectTimeout);
                                                  // mellerexUserId is assumed to be non-null here. An
                                                  // unknown user throws at the Value access, inside
                                                  // the lock and after the permission check.
                                                  var createRoomTask = CreateRoomForDeviceWithKnownId(mellerexUserId!.Value, deviceUserId, request, waitJoinTimeout);
                                                  try
                                                  {
                                                      // WhenAll waits for both tasks even when one faults;
                                                      // awaiting it rethrows the first failure, which the
                                                      // catch below sorts out.
                                                      await Task.WhenAll(disconnectDevicesTask, createRoomTask);
                                                      return await createRoomTask;
                                                  }
                                                  catch (Exception e)
                                                  {
                                                      // Room creation succeeded and only the reconnect
                                                      // failed, so the room is still returned.
                                                      if (!createRoomTask.IsFaulted)
                                                      {
                                                          return await createRoomTask;
                                                      }

                                                      // When creation failed, a DeviceMissingException
                                                      // from the reconnect takes precedence over the
                                                      // creation error.
                                                      if (disconnectDevicesTask.Exception?.InnerException is DeviceMissingException deviceMissingEx)
                                                      {
                                                          throw deviceMissingEx;
                                                      }

                                                      if (createRoomTask.Exception != null)
                                                      {
                                                          // Rethrows the unwrapped inner exception so callers
                                                          // see its own type rather than an
                                                          // AggregateException; the stack trace restarts here.
                                                          throw createRoomTask.Exception.InnerException!;
                                                      }

                                                      throw;
                                                  }
                                              }

                                              // A user chat that already contains this user is
                                              // returned as is, so repeated requests from the same
                                              // user for the same device get the same room.
                                              var existingRoom = userDeviceRooms.FirstOrDefault(r => r.RoomType == RoomType.ChatWithUser && r.Participants.Any(p => p.UserId == mellerexUserId));
                                              if (existingRoom != null)
                                              {
                                                  return existingRoom;
                                              }

                                              // Only the first of the device's rooms is inspected;
                                              // the list is non-empty here because the empty case
                                              // returned above.
                                              var roomWithParticipant = userDeviceRooms.First().Participants.Where(p => p.UserId != deviceUserId);
                                              var registeredParticipants = await GetParticipantsByIds(roomWithParticipant.Select(p => p.UserId));
                                              // OrderBy on a bool puts false first, so members
                                              // other than the requester come before the
                                              // requester. With participants [requester, A], both
                                              // members, A is reported. First throws
                                              // InvalidOperationException when no member is found.
                                              var registeredParticipant = registeredParticipants.OrderBy(x => x.Id == mellerexUserId).First(p => p.Type == ParticipantType.Member);
                                              throw new ParticipantAlreadyInSessionException(registeredParticipant.Id, request.DeviceId);
                                          });
        }
        finally
        {
            // Runs after success or failure, so lock entries do not pile up per device id.
            _asyncLockManager.Delete(deviceId);
        }
    }

    private async Task<IEnumerable<Room>> GetRoomsByParticipant(Guid participantId)
    {
        return await _roomService.GetByParticipantAsync(participantId);
    }

    /// <inheritdoc/>
    public async Task<ActionResult<AddDeviceToRoomResponse>> AddParticipantToRoomAsync(Guid        userPublicId,
                                                                                       Guid        roomId,
                                                                                       AddDeviceToRoomRequest request,
                                                                                       string      deviceName,
                                                                                       Func<Task>  checkCreatePermission)
    {
        // Unlike room creation, this path takes no per-device lock, and it reports a missing or
        // full room through status codes instead of exceptions.
        var room = await _roomService.GetAsync(roomId);

        var addDeviceToRoomResponse = new AddDeviceToRoomResponse();

        if (room == null)
        {
            return new ObjectResult(addDeviceToRoomResponse)
            {
                StatusCode = StatusCodes.Status400BadRequest
            };
        }

        var roomSettings = await _roomSettingsService.GetSettings();

        // Counts current participants against the configured limit; with a limit of 2 and two
        // participants present, the result is 403 with IsParticipantLimitReached set.
        if (room.Participants.Count >= roomSettings.ParticipantLimitPerRoom)
        {
            addDeviceToRoomResponse.IsParticipantLimitReached = true;

            return new ObjectResult(addDeviceToRoomResponse)
            {
                StatusCode = StatusCodes.Status403Forbidden
            };
        }

        var waitJoinTimeout = TimeSpan.FromSeconds(_deviceConnectTimeout);

        // The device participant record is obtained or created before it is known whether the
        // device can join, so a record can exist even when the request is rejected below.
        var deviceUserId = await GetOrCreateParticipantIdByExternalId(request.DeviceId, deviceName);
        var rooms = (await GetRoomsByParticipant(deviceUserId)).ToList();

        // Set before branching, so every later response carries the device participant id.
        addDeviceToRoomResponse.ParticipantId = deviceUserId;
        if (!rooms.Any())
        {
            await checkCreatePermission();
            var disconnectDevicesTask = ReconnectDevice(request.DeviceId);
            // The requester's participant id is passed to the room service, or null when the user
            // has no participant record.
            var participant = await _participantService.GetByExternalId(userPublicId.ToString());
            var addParticipantTask = _roomService.AddParticipantWithTimeout(roomId, new RoomParticipant { UserId = deviceUserId }, waitJoinTimeout, participant?.Id);
            try
            {
                // Same concurrent reconnect-and-join pattern as room creation, with the same order
                // of precedence when something fails.
                await Task.WhenAll(disconnectDevicesTask, addParticipantTask);
                addDeviceToRoomResponse.Success = true;
                return new ObjectResult(addDeviceToRoomResponse)
                {
                    StatusCode = StatusCodes.Status200OK
                };
            }
            catch (Exception)
            {
                // Only the reconnect failed and the participant was added, so success is reported,
                // as in room creation.
                if (!addParticipantTask.IsFaulted)
                {
                    addDeviceToRoomResponse.Success = true;
                    return new ObjectResult(addDeviceToRoomResponse)
                    {
                        StatusCode = StatusCodes.Status200OK
                    };
                }

                if (disconnectDevicesTask.Exception?.InnerException is DeviceMissingException deviceMissingEx)
                {
                    throw deviceMissingEx;
                }

                if (addParticipantTask.Exception != null)
                {
                    throw addParticipantTask.Exception.InnerException!;
                }
                
                throw;
            }
        }

        // The device is already in the target room. The bare response converts implicitly to a 200
        // result, and Success is not set on this path.
        if (rooms.Any(r => r.Id == roomId))
        {
            return addDeviceToRoomResponse;
        }

        var deviceRoom = rooms.First();
        var roomWithParticipant = deviceRoom.Participants.Where(p => p.UserId != deviceUserId);
        var registeredParticipants = await GetParticipantsByIds(roomWithParticipant.Select(p => p.UserId));
        // Same ordering as in room creation, but the requester is matched by ExternalId against
        // the public id rather than by participant Id.
        var registeredParticipant = registeredParticipants.OrderBy(x => x.ExternalId == userPublicId.ToString()).First(p => p.Type == ParticipantType.Member);
        // SupportRequest rooms map to the SupportRequest session type; every other room type maps
        // to Adhoc.
        throw new ParticipantAlreadyInSessionException(registeredParticipant.Id, request.DeviceId) { ChatSessionType = deviceRoom.RoomType == RoomType.SupportRequest ? Framework.Client.LiveSupport.Enums.ChatSessionTypes.SupportRequest : Framework.Client.LiveSupport.Enums.ChatSessionTypes.Adhoc };
    }

    /// <inheritdoc/>
    public async Task ConfigureMcLicense(LicenseUpdateNotification? licenseDetails)
    {
        // A null notification is ignored without logging.
        if (licenseDetails == null)
        {
            return;
        }

        try
        {
            // Guid.Parse throws on a malformed or null installation id; that failure is caught
            // below, logged and rethrown along with any error from the settings store.
            await _settingsDataProvider!.SetMcLicenseDetails(new McLicenseDetails
            {
                McRegistrationCode = licenseDetails.McRegCode,
                McInstallationId   = Guid.Parse(licenseDetails.McInstallationId)
            });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error when configuring MobiControl license");
            throw;
        }
    }

    public async Task<MellerexParticipant?> GetParticipantByExternalId(string externalId)
    {
        return await _participantService.GetByExternalId(externalId);
    }

    public async Task<Guid?> GetParticipantIdByExternalId(string externalId)
    {
        return await _participantService.GetParticipantIdByExternalId(externalId);
    }

    /// <summary>
    /// Used by both busy-device paths to load the other occupants of the device's room and find a
    /// member to report.
    /// </summary>
    public async Task<IEnumerable<MellerexParticipant>> GetParticipantsByIds(IEnumerable<Guid> ids)
    {
        return await _participantService.GetByIds(ids);
    }

    private async Task<Guid> GetOrCreateParticipantIdByExternalId(string externalId, string? deviceName)
    {
        // Returns the UserId of the participant for this external id, whether it already existed
        // or was just created.
        var participant = await _participantService.GetOrCreateParticipantIdByExternalId(externalId, deviceName);

        return participant.UserId;
    }

    /// <summary>
    /// Builds a ChatWithUser room owned by the user, holding exactly the user and the device, and
    /// passes the join timeout through to the room service.
    /// </summary>
    private async Task<Room> CreateRoomForDeviceWithKnownId(Guid userId, Guid deviceParticipantId, CreateRoomRequest request, TimeSpan? waitJoinTimeout)
    {
        if (request == null)
        {
            throw new InvalidOperationException("Attempted to create room without passing proper value");
        }

        var newChat = new Room
        {
            Name = request.RoomName,
            OwnerId = userId,
            RoomType = RoomType.ChatWithUser,
            Participants = new List<RoomParticipant>(2)
            {
                new() { UserId = userId },
                new() { UserId = deviceParticipantId }
            }
        };
        return await _roomService.CreateAsync(newChat, waitJoinTimeout);
    }

    /// <summary>
    /// Takes the external device id, not the participant guid, because it is sent to the device
    /// service client.
    /// </summary>
    private async Task ReconnectDevice(string mcDeviceId)
    {
        try
        {
            await _landanixServiceClient.ReconnectDeviceToChatService(mcDeviceId);
        }
        catch (InvalidOperationException e)
        {
            _logger.LogError(e, "Failed to send message to reconnect device to chat service");
        }
    }
}
